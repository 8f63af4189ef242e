using System;
using System.Net;
using System.Text;
using System.Xml.Linq;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Zimbra;
using NLog;

/// <summary>
/// Holds the current item, folder and REST client shared by the Zimbra exporters.
/// </summary>
internal class ZimbraItemExporterBase : ItemExporterBase
{
	protected XNamespace ZimbraNamespace = ResourceStrings.GetString(-1585227884);
	protected ZimbraItem CurrentItem;
	protected ZimbraFolder CurrentFolder;
	protected ZimbraRestClient WebClient;

	public ZimbraItemExporterBase(Configuration configuration, ZimbraItem item, UserConfiguration user, ZimbraFolder folder, ZimbraRestClient webClient) : base(configuration)
	{
		this.CurrentItem = item;
		this._user = user;
		this._userId = this._user.ImportName;
		this.CurrentFolder = folder;
		this.WebClient = webClient;
	}

	/// <summary>
	/// Downloads the item from the folder path plus the item id. The format is added only when it
	/// is not empty. A null response throws, and every failure is logged and rethrown.
	/// </summary>
	protected byte[] GetItemBytes(string format)
	{
		byte[] result;
		try
		{
			string url = this.CurrentFolder.BasePath + ResourceStrings.GetString(-1585227834) + this.CurrentItem.Id;
			if (!string.IsNullOrEmpty(format))
			{
				url = url + ResourceStrings.GetString(-1585227827) + format;
			}
			ZimbraItemExporterBase.logger.Debug<string, string>(ResourceStrings.GetString(-1585227823), this._messageId, url);
			byte[] bytes = this.WebClient.GetBytes(url);
			if (bytes == null)
			{
				throw new ZimbraExporterException(string.Format(ResourceStrings.GetString(-1585228255), url));
			}
			result = bytes;
		}
		catch (Exception ex)
		{
			ZimbraItemExporterBase.logger.Warn<string, string>(ResourceStrings.GetString(-1585228201), this._messageId, ex.Message);
			throw;
		}
		return result;
	}

	/// <summary>
	/// Same URL rules as GetItemBytes, but returns text. Empty text throws.
	/// </summary>
	protected string GetItemText(string format)
	{
		string result;
		try
		{
			string url = this.CurrentFolder.BasePath + ResourceStrings.GetString(-1585227834) + this.CurrentItem.Id;
			if (!string.IsNullOrEmpty(format))
			{
				url = url + ResourceStrings.GetString(-1585227827) + format;
			}
			ZimbraItemExporterBase.logger.Debug<string, string>(ResourceStrings.GetString(-1585227823), this._messageId, url);
			string itemText = this.WebClient.GetText(url);
			// Invalid XML characters are removed only for one specific format value.
			if (ResourceStrings.GetString(-1585230721).Equals(format))
			{
				itemText = StringUtil.RemoveInvalidXmlChars(itemText);
			}
			if (string.IsNullOrEmpty(itemText))
			{
				throw new ZimbraExporterException(string.Format(ResourceStrings.GetString(-1585228255), url));
			}
			result = itemText;
		}
		catch (Exception ex)
		{
			ZimbraItemExporterBase.logger.Warn<string, string>(ResourceStrings.GetString(-1585228201), this._messageId, ex.Message);
			throw;
		}
		return result;
	}

	/// <summary>
	/// Downloads one numbered MIME part of the current item from the server base URL. A null
	/// response throws, and failures are logged and rethrown.
	/// </summary>
	protected byte[] GetAttachmentBytes(int part)
	{
		byte[] result;
		try
		{
			string url = string.Format(ResourceStrings.GetString(-1585228117), ZimbraRestClient.BuildBaseUrl(this._configuration, this._configuration.ZimbraServerAddress), this.CurrentItem.Id, part);
			ZimbraItemExporterBase.logger.Debug<string, string>(ResourceStrings.GetString(-1585228072), this._messageId, url);
			byte[] bytes = this.WebClient.GetBytes(url);
			if (bytes == null)
			{
				throw new ZimbraExporterException(string.Format(ResourceStrings.GetString(-1585228504), url));
			}
			result = bytes;
		}
		catch (Exception ex)
		{
			ZimbraItemExporterBase.logger.Warn<string, string>(ResourceStrings.GetString(-1585228201), this._messageId, ex.Message);
			throw;
		}
		return result;
	}

	private static Logger logger = LogManager.GetLogger(ResourceStrings.GetString(-1585227871));
}
