/*
 * Parses raw Exchange Web Services XML responses and turns error responses into exceptions.
 * ParseAndValidate rejects empty text and parses the XML. When the first ResponseCode element is
 * not NoError, it throws an AutodiscoverException carrying the code, the message text and any
 * inner-error details. GetItemIdFromResponse reads the first ItemId from a parsed document.
 * Element, attribute and namespace names are shared constants, so every lookup uses the same
 * spellings.
 */
using NLog;
using System;
using System.Linq;
using System.Xml.Linq;

namespace mireza.Migration.ExchangeWS.Utils
{
    public static class ExchangeResponseUtil
    {
        /// <summary>
        /// Each XName lookup must pair an element name with the correct namespace here, or the
        /// Descendants search finds nothing.
        /// </summary>
        public const string TYPES_NAMESPACE = "http://schemas.microsoft.com/exchange/services/2006/types";
        public const string ERRORS_NAMESPACE = "http://schemas.microsoft.com/exchange/services/2006/errors";
        public const string MESSAGES_NAMESPACE = "http://schemas.microsoft.com/exchange/services/2006/messages";

        public const string NO_ERROR_RESPONSE_CODE = "NoError";

        public const string RESPONSE_CODE_ELEMENT_NAME = "ResponseCode";

        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("ExchangeResponseUtil");
        public const string MESSAGE_TEXT_ELEMENT_NAME = "MessageText";
        public const string MESSAGE_ELEMENT_NAME = "Message";
        public const string MESSAGE_XML_ELEMENT_NAME = "MessageXml";
        public const string VIOLATION_ELEMENT_NAME = "Violation";
        public const string ITEM_ID_ELEMENT_NAME = "ItemId";
        public const string ID_ATTRIBUTE_NAME = "Id";
        public const string CHANGE_KEY_ATTRIBUTE_NAME = "ChangeKey";
        public const string VALUE_ELEMENT_NAME = "Value";
        public const string NAME_ATTRIBUTE_NAME = "Name";
        /// <summary>
        /// These are values of the Name attribute on Value elements, not element names.
        /// </summary>
        public const string INNER_ERROR_MESSAGE_TEXT_VALUE = "InnerErrorMessageText";
        public const string INNER_ERROR_RESPONSE_CODE_VALUE = "InnerErrorResponseCode";

        public static XDocument ParseAndValidate(string responseString)
        {
            // Null and empty strings both throw before parsing; whitespace-only text reaches
            // XDocument.Parse and fails there with an XmlException.
            if (string.IsNullOrEmpty(responseString))
            {
                logger.Warn("Response is null!");
                throw new Exception("Empty response from server");
            }
            logger.Trace("Response : " + responseString);
            XDocument doc = XDocument.Parse(responseString);

            // Only the first ResponseCode in the errors namespace counts, and a document with none
            // passes as a success.
            var responseCode = doc.Descendants(XName.Get(RESPONSE_CODE_ELEMENT_NAME, ERRORS_NAMESPACE)).FirstOrDefault();
            // Equals is ordinal and case-sensitive, so "noerror" would be treated as an error.
            if (responseCode != null && !responseCode.Value.Equals(NO_ERROR_RESPONSE_CODE))
            {
                var messageText = doc.Descendants(XName.Get(MESSAGE_TEXT_ELEMENT_NAME, ERRORS_NAMESPACE)).FirstOrDefault()?.Value;
                // A missing message text concatenates as empty. For example, code
                // ErrorAccessDenied with text "Denied" starts the message as "Response exception:
                // ResponseCode: ErrorAccessDenied Message:Denied", followed by a newline and
                // "---".
                var sb = new System.Text.StringBuilder("Response exception: ResponseCode: " + responseCode.Value + " Message:" + messageText + "\n---");

                var message = doc.Descendants(XName.Get(MESSAGE_XML_ELEMENT_NAME, ERRORS_NAMESPACE))?.FirstOrDefault();
                if (message != null)
                {
                    // Inner-error details come from Value elements in the messages namespace under
                    // the first MessageXml, matched by their Name attribute.
                    var violations = message.Descendants(XName.Get(VALUE_ELEMENT_NAME, MESSAGES_NAMESPACE));
                    if (violations != null && violations.Count() > 0)
                    {
                        var inErmsgtextVal = violations?.FirstOrDefault(d => d.Attribute("Name")?.Value == INNER_ERROR_MESSAGE_TEXT_VALUE)?.Value;
                        var inerrrspCodeVal = violations?.FirstOrDefault(d => d.Attribute("Name")?.Value == INNER_ERROR_RESPONSE_CODE_VALUE)?.Value;

                        // Each inner detail is appended only when present and non-empty, and each
                        // gets its own newline-and-dashes separator.
                        if (!string.IsNullOrEmpty(inErmsgtextVal))
                        {
                            sb.Append("InnerErrorMessageText :" + inErmsgtextVal + "\n---");
                        }

                        if (!string.IsNullOrEmpty(inerrrspCodeVal))
                        {
                            sb.Append("InnerErrorResponseCode :" + inerrrspCodeVal + "\n---");
                        }
                    }
                }
                logger.Warn(sb);
                // Every non-NoError code surfaces as AutodiscoverException, so callers must catch
                // that type to handle errors from this method.
                throw new AutodiscoverException(sb.ToString());
            }
            return doc;
        }

        /// <summary>
        /// Reads the first ItemId in the types namespace; a missing Id or ChangeKey attribute
        /// throws a null reference exception.
        /// </summary>
        public static Independentsoft.Exchange.ItemId GetItemIdFromResponse(XDocument documentResponse)
        {
            // Searches the whole document, so the first ItemId in document order is used even when
            // several items are returned.
            XElement item = documentResponse.Descendants(XName.Get(ITEM_ID_ELEMENT_NAME, TYPES_NAMESPACE)).FirstOrDefault();
            if (item == null)
            {
                throw new AutodiscoverException("Response is not containing an item!");
            }
            Independentsoft.Exchange.ItemId itemId = new Independentsoft.Exchange.ItemId(item.Attribute(ID_ATTRIBUTE_NAME).Value, item.Attribute(CHANGE_KEY_ATTRIBUTE_NAME).Value);
            return itemId;
        }
    }
}
