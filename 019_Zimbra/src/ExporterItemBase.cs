using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Zimbra;
using Independentsoft.Exchange;
using NLog;

/// <summary>
/// Base class for Zimbra Item exporter.
/// </summary>
internal class ExporterItemBase : ItemExporterBase
{
    protected ZimbraItem Item;
    protected ZimbraFolder Folder;

    protected ZimbraRestClient Client;


    protected XNamespace ItemXmlNamespace = MigrationConstants.ZmMigrationNamespace;

    public ExporterItemBase(Configuration configuration, ZimbraItem item, UserConfiguration user, ZimbraFolder folder, ZimbraRestClient webClient) :
        base(configuration)
    {
        Item = item;
        _user = user;
        _userId = _user.ImportName;

        Folder = folder;
        Client = webClient;

    }

    // Create a logger for use in this class
    private static Logger _logger = LogManager.GetLogger(MigrationConstants.ZmMigrationNamespace);

    /// <summary>
    /// A null or empty partSpecifier downloads the whole item.
    /// </summary>
    protected byte[] FetchItemBytes(string partSpecifier)
    {
        byte[] data = null;
        try
        {
            // https://server.example.tld/home/user@example.tld/inbox/Item1?auth=co&id=747&pst=3&part=1

            string url = Folder.BasePath + "/" + Item.Id;
            if (!string.IsNullOrEmpty(partSpecifier))
            {
                url = url + "&part=" + partSpecifier;
            }

            _logger.Debug($"(messageid={_messageId}): {url}");

            data = Client.GetBytes(url);
            // A null result is turned into an exception that the catch below logs and rethrows
            // like any other download error.
            if (data == null)
            {
                // this should not happen since the exception should be thrown in the WebClient call
                throw new ZimbraExporterException(string.Format(ZimbraConstants.FailedDownloadingItem, url));
            }
        }
        catch (Exception ex)
        {
            _logger.Warn($"(messageid={_messageId}) {ZimbraConstants.FailedToDownload} error={ex.Message}");
            // "throw;" keeps the original exception type and stack trace, so callers may get
            // WebException and not only ZimbraExporterException.
            throw;
        }
        return data;
    }

    /// <summary>
    /// reads the string content from zimbra
    /// part can be t1 or h1 for text or html body
    /// </summary>
    protected string FetchItemText(string partSpecifier)
    {
        string data = null;
        try
        {
            string url = Folder.BasePath + "/" + Item.Id;
            if (!string.IsNullOrEmpty(partSpecifier))
            {
                url = url + "&part=" + partSpecifier;
            }

            _logger.Debug($"(messageid={_messageId}): {url}");

            data = Client.GetString(url);
            // Only text part 1 is cleaned of characters invalid in XML; HTML and other parts are
            // returned as downloaded. Cleaning runs before the empty check, so a body made only of
            // invalid characters also ends in an exception.
            if (ZimbraConstants.ZimbraTextPart1.Equals(partSpecifier))
            {
                // for text remove XML invalid chars
                data = StringUtil.RemoveInvalidXmlChars(data);
            }

            // An empty string counts as a failed download, so an item with an empty body throws
            // rather than returning "".
            if (string.IsNullOrEmpty(data))
            {
                // this should not happen since the exception should be thrown in the WebClient call
                throw new ZimbraExporterException(string.Format(ZimbraConstants.FailedDownloadingItem, url));
            }
        }
        catch (Exception ex)
        {
            _logger.Warn($"(messageid={_messageId}) {ZimbraConstants.FailedToDownload} error={ex.Message}");
            throw;
        }
        return data;
    }


    /// <summary>
    /// The URL starts from the configured server address, not from the folder path, and carries the
    /// item id along with attachmentId.
    /// </summary>
    protected byte[] FetchPartBytes(int attachmentId)
    {
        byte[] data = null;
        try
        {
            // https://server.example.tld/service/content/get?id=438&msgid=747&part=2&auth=co&pst=3

            string url = String.Format(ZimbraConstants.ZimbraGetAttachmentPatternUrl,
                ZimbraRestClient.BuildBaseUrl(_configuration, _configuration.ZimbraServerAddress),
                Item.Id, attachmentId);

            _logger.Debug($"(messageid={_messageId}): {url}");

            data = Client.GetBytes(url);
            if (data == null)
            {
                // this should not happen since the exception should be thrown in the WebClient call
                throw new ZimbraExporterException(string.Format(ZimbraConstants.FailedDownloadingAttachment, url));
            }
        }
        catch (Exception ex)
        {
            _logger.Warn($"(messageid={_messageId}) {ZimbraConstants.FailedToDownload} error={ex.Message}");
            throw;
        }
        return data;
    }

}
