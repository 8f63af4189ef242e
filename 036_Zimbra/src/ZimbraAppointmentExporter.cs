using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Zimbra;
using NLog;

internal sealed class ZimbraAppointmentExporter : ZimbraItemExporterBase
{
	public ZimbraAppointmentExporter(Configuration configuration, ZimbraItem item, UserConfiguration user, ZimbraFolder folder, ZimbraRestClient webClient, ZimbraService zimbraService) : base(configuration, item, user, folder, webClient)
	{
		this.zimbraService = zimbraService;
	}

	/// <summary>
	/// Only items whose share lookup finds a match try MIME part 1. If that path fails or yields
	/// empty text, the raw item text is used. attachments is replaced only when the MIME path
	/// succeeds. The result has one item per parsed event.
	/// </summary>
	public List<ZimbraItem> ExportAppointments(ref List<ItemAttachment> attachments)
	{
		string calendarText = null;
		bool isShared = false;
		try
		{
			string content = this.zimbraService.GetFolderShares(ZimbraSoap.GetSoapUrl(this._configuration, this._configuration.ZimbraServerAddress), this.CurrentItem.Id);
			// Only the existence of a matching element matters, so the loop stops at the first
			// one.
			foreach (XElement xelement in XDocument.Parse(content).Descendants(ZimbraFolder.Namespace + ResourceStrings.GetString(-1585230209)))
			{
				isShared = true;
				break;
			}
		}
		catch (Exception ex)
		{
			ZimbraAppointmentExporter.logger.Warn<string, string>(ResourceStrings.GetString(-1585227747), this._messageId, ex.Message);
		}
		if (isShared)
		{
			try
			{
				Chilkat.Mime mimeObject = MimeUtils.GetMimeObject(this.GetAttachmentBytes(1));
				calendarText = MimeUtils.GetAppointmentContent(mimeObject);
				if (string.IsNullOrEmpty(calendarText))
				{
					// Throwing here sends empty calendar content through the same
					// log-and-fall-back path as a download failure.
					throw new ZimbraExporterException(ResourceStrings.GetString(-1585230583));
				}
				ZimbraAppointmentExporter.logger.Debug<string, string>(ResourceStrings.GetString(-1585230521), Environment.NewLine, calendarText);
				attachments = MimeUtils.GetAttachments(mimeObject);
			}
			catch (Exception ex)
			{
				ZimbraAppointmentExporter.logger.Warn<string, string>(ResourceStrings.GetString(-1585230475), this._messageId, ex.Message);
			}
		}
		if (string.IsNullOrEmpty(calendarText))
		{
			try
			{
				calendarText = this.GetItemText(null);
				ZimbraAppointmentExporter.logger.Trace<string, string>(ResourceStrings.GetString(-1585230521), Environment.NewLine, calendarText);
			}
			catch (Exception ex)
			{
				ZimbraAppointmentExporter.logger.Warn<string, string>(ResourceStrings.GetString(-1585230298), this._messageId, ex.Message);
				// The error is rethrown because the raw download is the last source left.
				throw;
			}
		}
		if (string.IsNullOrEmpty(calendarText))
		{
			throw new ZimbraExporterException(ResourceStrings.GetString(-1585230339));
		}
		return this.ParseAppointments(calendarText);
	}

	private List<ZimbraItem> ParseAppointments(string content)
	{
		ICalParser icalParser = new ICalParser();
		List<ZimbraItem> items = new List<ZimbraItem>();
		List<ICalEvent> events = icalParser.ParseICalEvents(content);
		string idSuffix = string.Empty;
		int eventNumber = 0;
		foreach (ICalEvent icalEvent in events)
		{
			// The first event keeps the original Id. Later events get a suffix plus their 1-based
			// position, e.g. the third event gets suffix + "3".
			if (eventNumber++ > 0)
			{
				idSuffix = ResourceStrings.GetString(-1585230811) + eventNumber.ToString();
			}
			items.Add(new ZimbraItem
			{
				Date = this.CurrentItem.Date,
				Id = this.CurrentItem.Id + idSuffix,
				IsRead = this.CurrentItem.IsRead,
				MessageType = this.CurrentItem.MessageType,
				Subject = this.CurrentItem.Subject,
				Tags = this.CurrentItem.Tags,
				Uid = this.CurrentItem.Uid,
				Content = icalEvent.Content
			});
		}
		return items;
	}

	private static Logger logger = LogManager.GetLogger(ResourceStrings.GetString(-1585227280));

	private ZimbraService zimbraService;
}
