using mireza.Common;
using mireza.Migration.Core;
using NLog;
using System;
using System.Xml;

namespace mireza.Migration.Scalix
{
    /// <summary>
    /// Represents a parent class for all Scalix XML item exporters
    /// </summary>
    class ScalixItemExporter : ItemExporterBase
    {
        #region Fields

        /// <summary>
        /// The raw item export data
        /// </summary>
        protected string ListingXml = null;

        /// <summary>
        /// The item identifier
        /// </summary>
        protected string ListingId = null;

        /// <summary>
        /// The change key
        /// </summary>
        protected string ServerName = null;

        /// <summary>
        /// The item class
        /// </summary>
        protected string MailboxName = null;

        /// <summary>
        /// The folder identifier that contains the item
        /// </summary>
        protected string AccountName = null;

        /// <summary>
        /// The parent folder change key
        /// </summary>
        protected string AccountPassword = null;

        /// <summary>
        /// The request helper
        /// </summary>
        protected WebRequestHelper RequestHelper = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalixItemExporter"/> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="requestHelper">The request helper</param>
        public ScalixItemExporter(Configuration configuration, WebRequestHelper requestHelper)
            : base(configuration)
        {
            RequestHelper = requestHelper;
        }

        #endregion 

        #region Logger

        /// <summary>
        /// The logger
        /// </summary>
        private static Logger logger = LogManager.GetLogger("mireza.Migration.ItemExplorerVisitor");

        #endregion

        #region Methods

        /// <summary>
        /// Parses the item meta information element
        /// </summary>
        protected void ReadListingHeader()
        {
            // The listing is expected to start directly with the item element; a leading XML
            // declaration or whitespace node would make the name check below fail.
            XmlReader reader = StringUtil.GetReader(ListingXml);
            reader.Read();
            if (!reader.Name.Equals("item"))
            {
                throw new ScalixExporterException("The xml element item is the root element!");
            }
            // The fields are filled from attributes whose names differ from the field names: href
            // gives the id, modseq the change id, suffix the item class, folder the folder id and
            // fldmodseq the parent folder change key.
            ListingId = reader.GetAttribute("href");
            ServerName = reader.GetAttribute("modseq");
            MailboxName = reader.GetAttribute("suffix");
            AccountName = reader.GetAttribute("folder");
            AccountPassword = reader.GetAttribute("fldmodseq");

            // All five attributes are required; the first empty one aborts the parse, so fields
            // read above may already be set when the exception is thrown.
            if (string.IsNullOrEmpty(ListingId))
            {
                throw new ScalixExporterException("The href element contains the item id but the attribute was empty or not found!");
            }
            logger.Debug("itemid: " + ListingId);

            if (string.IsNullOrEmpty(ServerName))
            {
                throw new ScalixExporterException("The modseq attribute contains the change id but the attribute was empty or not found!");
            }

            if (string.IsNullOrEmpty(MailboxName))
            {
                throw new ScalixExporterException("The suffix attribute contains the item class but the attribute was empty or not found!");
            }

            if (string.IsNullOrEmpty(AccountName))
            {
                throw new ScalixExporterException("The folder attribute contains the folder id but the attribute was empty or not found!");
            }

            if (string.IsNullOrEmpty(AccountPassword))
            {
                throw new ScalixExporterException("The fldmodseq attribute contains the parent folder change key but the attribute was empty or not found!");
            }
        }

        /// <summary>
        /// Downloads the item meta information (MDN)
        /// </summary>
        /// <returns></returns>
        private string DownloadMDN()
        {
            // The meta information URL is the item id followed by "/~", adding the slash only when
            // missing, so "a/b" and "a/b/" both become "a/b/~".
            string urlWithItemId = _messageId;
            if (!urlWithItemId.EndsWith("/")) urlWithItemId += "/";
            urlWithItemId += "~";

            logger.Debug("Requesting item meta information for messageid: " + _messageId + ". Url: " + urlWithItemId);

            // The request uses the special user name from the configuration and the configured
            // password, not the account of the migrated user.
            string response = RequestHelper.MakeGetRequest(urlWithItemId, "text/x-suse-ximap-mdn", ScalixUserExporter.GetSpecialUsername(_configuration), _configuration.ScalixPassword, true);
            // A null or empty response is treated as a failed download rather than as an item
            // without meta information.
            if (string.IsNullOrEmpty(response))
            {
                throw new ScalixExporterException("Failed to download the item meta information. Download retunred 0 length response!");
            }
            return response;
        }

        /// <summary>
        /// Searches the item meta information (MDN) for the item by specified attribute value 
        /// </summary>
        /// <param name="data">The item meta information.</param>
        /// <param name="searchAttributeValue">The search attribute value.</param>
        /// <returns></returns>
        private string FindMDNSearchKeys(string data, string searchAttributeValue)
        {
            XmlReader reader = StringUtil.GetReader(data);

            reader.MoveToContent();

            // Only elements named "DAV:d:multistatus" are checked, and the first one whose element
            // attribute equals the search value wins; later matches are ignored.
            while (reader.Read())
            {
                XmlNodeType type = reader.NodeType;
                if (type == XmlNodeType.Element)
                {
                    if (reader.Name.Equals("DAV:d:multistatus"))
                    {
                        string attributeValue = reader.GetAttribute("element");
                        if (!string.IsNullOrEmpty(attributeValue) && attributeValue.Equals(searchAttributeValue))
                        {
                            string href = reader.GetAttribute("href");

                            return href;
                        }
                    }
                }
            }
            // Null means no matching element was found, and the caller turns that into an
            // exception.
            return null;
        }

        /// <summary>
        /// Downloads the item that matches the specified attribute value in the item meta information (MDN)
        /// </summary>
        /// <param name="searchAttributeValue">The search attribute value.</param>
        /// <returns></returns>
        /// <exception cref="ScalixExporterException">
        /// The item meta information must contain a search attribute value.
        /// </exception>
        protected string DownloadItem(string searchAttributeValue)
        {
            // Each call downloads the meta information again, so fetching several parts of one
            // item costs one extra request per part.
            string href = FindMDNSearchKeys(DownloadMDN(), searchAttributeValue);
            if (string.IsNullOrEmpty(href))
            {
                throw new ScalixExporterException("The item meta information does not contain the searched attribute value!");
            }

            string response = null;

            logger.Debug("Requesting item for messageid: " + _messageId + ". Url: " + href);

            // The item is fetched from the href found in the meta information, with the same
            // content type and credentials as the meta request.
            response = RequestHelper.MakeGetRequest(href, "text/x-suse-ximap-mdn", ScalixUserExporter.GetSpecialUsername(_configuration), _configuration.ScalixPassword, true);
            if (string.IsNullOrEmpty(response))
            {
                throw new ScalixExporterException("Failed to download the item. Download returned 0 length response!");
            }
            return response;
        }
        #endregion
    }
}
