/*
 * Reads one item's header XML into id, parent, type, owner and user fields, and downloads an
 * item's content in two GET requests. FetchContent first fetches a listing under the inherited
 * _messageId and finds the element whose id attribute matches the requested one. It then fetches
 * the URL that element names. Each failed check along the way throws ScalixExporterException.
 */
using NLog;
using System;
using System.Xml;

using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Scalix;

class ScalixMessageExporter : ItemExporterBase
{
    protected String DocumentXml;
    protected String MessageId;
    protected String ParentId;
    protected String ItemType;
    protected String OwnerName;
    protected String UserName;
    protected WebRequestHelper RequestHelper = null;

    private static Logger logger = LogManager.GetLogger(StringLookup.bgo(-1509564053));

    public ScalixMessageExporter(Configuration configuration, WebRequestHelper wrHelp) : base(configuration)
    {
        this.RequestHelper = wrHelp;
    }

    /// <summary>
    /// DocumentXml must be set first. All five fields are assigned before any check, so when an
    /// exception is thrown they still hold whatever was read.
    /// </summary>
    protected void ParseItemHeader()
    {

        XmlReader reader = StringUtil.GetReader(DocumentXml);
        reader.Read();
        // Only the first node read is checked. If its name is not the expected one, the item is
        // rejected.
        if (!reader.Name.Equals(StringLookup.bgo(-1509564078)))
        {
            throw new ScalixExporterException(StringLookup.bgo(-1509564089));
        }
        this.MessageId = reader.GetAttribute(StringLookup.bgo(-1509564262));
        this.ParentId = reader.GetAttribute(StringLookup.bgo(-1509562481));
        this.ItemType = reader.GetAttribute(StringLookup.bgo(-1509564283));
        this.OwnerName = reader.GetAttribute(StringLookup.bgo(-1509564162));
        this.UserName = reader.GetAttribute(StringLookup.bgo(-1509564177));

        if (String.IsNullOrEmpty(this.MessageId))
        {
            throw new ScalixExporterException(StringLookup.bgo(-1509564192));
        }
        else
        {
            logger.Debug(StringLookup.bgo(-1509564359), this.MessageId);
        }

        if (String.IsNullOrEmpty(this.ParentId))
        {
            throw new ScalixExporterException(StringLookup.bgo(-1509564408));
        }

        if (String.IsNullOrEmpty(this.ItemType))
        {
            throw new ScalixExporterException(StringLookup.bgo(-1509564319));
        }

        if (String.IsNullOrEmpty(this.OwnerName))
        {
            throw new ScalixExporterException(StringLookup.bgo(-1509560386));
        }

        if (String.IsNullOrEmpty(this.UserName))
        {
            throw new ScalixExporterException(StringLookup.bgo(-1509560429));
        }
    }

    private String FetchMessageListing()
    {
        string url = _messageId;
        // The fixed suffix is added only if it is missing, so _messageId with or without it gives
        // the same URL.
        if (!url.EndsWith(StringLookup.bgo(-1509560344)))
        {
            url += StringLookup.bgo(-1509560344);
        }
        url += StringLookup.bgo(-1509560352);
        logger.Debug(StringLookup.bgo(-1509560366), _messageId, url);
        String result = RequestHelper.MakeGetRequest(url, StringLookup.bgo(-1509560449),
            ScalixUserExporter.BuildUserPath(_configuration), _configuration.ScalixPassword, true, 0, null);
        // An empty or null response is treated as a failure instead of being parsed.
        if (String.IsNullOrEmpty(result))
        {
            throw new ScalixExporterException(StringLookup.bgo(-1509560464));
        }
        return result;
    }

    private String FindContentUrl(String message, String entlyId)
    {
        XmlReader reader = StringUtil.GetReader(message);
        reader.MoveToContent();
        while (reader.Read())
        {
            // Returns, from the first matching element, the same attribute that ParseItemHeader
            // reads as MessageId. It returns null when no element's id equals entlyId.
            if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals(StringLookup.bgo(-1509560649)))
            {
                string id = reader.GetAttribute(StringLookup.bgo(-1509560664));
                if (!String.IsNullOrEmpty(id) && id.Equals(entlyId))
                {
                    return reader.GetAttribute(StringLookup.bgo(-1509564262));
                }
            }
        }
        return null;
    }

    protected String FetchContent(String entlyId)
    {
        // Content takes two round trips: first the listing that names the content URL, then the
        // content itself. A missing URL or an empty body throws.
        String responseBody = FetchMessageListing();
        String url = FindContentUrl(responseBody, entlyId);
        if (String.IsNullOrEmpty(url))
        {
            throw new ScalixExporterException(StringLookup.bgo(-1509560669));
        }
        String messageBody = null;
        logger.Debug(StringLookup.bgo(-1509560599), _messageId, url);
        messageBody = RequestHelper.MakeGetRequest(url, StringLookup.bgo(-1509560449),
              ScalixUserExporter.BuildUserPath(_configuration), _configuration.ScalixPassword, true, 0, null);
        if (String.IsNullOrEmpty(messageBody))
        {
            throw new ScalixExporterException(StringLookup.bgo(-1509560801));
        }
        return messageBody;
    }
}
