/*
 * Validates raw EWS XML responses and reads the created item's identifier from them.
 * ParseAndValidate rejects empty text and parses the XML. If the first ResponseCode in the types
 * namespace is anything but NoError, it throws ExchangeWSImporterException with a message built
 * from MessageText and the inner-error Value entries under MessageXml. GetItemIdFromResponse takes
 * such a parsed document and reads its first ItemId.
 */
using Independentsoft.Exchange;
using NLog;
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace mireza.Migration.ExchangeWS.Utils
{
    public static class ExchangeResponseUtil
    {
        /// <summary>
        /// Every element lookup below uses this namespace, including ResponseCode and MessageText.
        /// </summary>
        public const string TYPES_NAMESPACE = "http://schemas.microsoft.com/exchange/services/2006/types";
        public const string ERRORS_NAMESPACE = "http://schemas.microsoft.com/exchange/services/2006/errors";
        public const string MESSAGES_NAMESPACE = "http://schemas.microsoft.com/exchange/services/2006/messages";

        public const string NO_ERROR_RESPONSE_CODE = "NoError";
        public const string RESPONSE_CODE_ELEMENT_NAME = "ResponseCode";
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
        /// This value and the one below are matched against the Name attribute of Value elements
        /// under MessageXml.
        /// </summary>
        public const string INNER_ERROR_MESSAGE_TEXT_VALUE = "InnerErrorMessageText";
        public const string INNER_ERROR_RESPONSE_CODE_VALUE = "InnerErrorResponseCode";

        private static readonly Logger _logger = LogManager.GetLogger("ExchangeResponseUtil");

        public static XDocument ParseAndValidate(string responseString)
        {
            if (string.IsNullOrEmpty(responseString))
            {
                _logger.Warn("The response from Exchange creating the item is not valid");
                throw new ExchangeWSImporterException("Exchange did not return a valid response for the item import.");
            }

            _logger.Trace("Exchange response is {0}", responseString);
            // XDocument.Parse throws XmlException on malformed text, and that exception leaves
            // this method unwrapped.
            var documentResponse = XDocument.Parse(responseString);
            
            // Only the first ResponseCode in document order is checked, and a response with none
            // counts as success.
            var responseCodeElement = documentResponse.Descendants(XName.Get(RESPONSE_CODE_ELEMENT_NAME, TYPES_NAMESPACE))
                .FirstOrDefault();
            if (responseCodeElement != null && !NO_ERROR_RESPONSE_CODE.Equals(responseCodeElement.Value))
            {
                var messageEleement = documentResponse.Descendants(XName.Get(MESSAGE_TEXT_ELEMENT_NAME, TYPES_NAMESPACE))
                    .FirstOrDefault();
                // A missing MessageText leaves that part of the message empty.
                var messageText = messageEleement?.Value;
                var messageBuilder = new StringBuilder($"Exchange operation resulted in error response code{responseCodeElement.Value} with message text {messageText} ");

                var messageXmlElement =
                    documentResponse.Descendants(XName.Get(MESSAGE_XML_ELEMENT_NAME, TYPES_NAMESPACE))
                        .FirstOrDefault();
                if (messageXmlElement != null)
                {
                    var valueElements = messageXmlElement.Descendants(XName.Get(VALUE_ELEMENT_NAME, TYPES_NAMESPACE));
                    if (valueElements != null && valueElements.Count() > 0)
                    {
                        // Each inner value is taken from the first Value whose Name attribute
                        // matches. Elements without a Name attribute never match because of the
                        // null-conditional.
                        var innerMessage = valueElements.FirstOrDefault(v =>
                            v.Attribute(NAME_ATTRIBUTE_NAME)?.Value == INNER_ERROR_MESSAGE_TEXT_VALUE)?.Value;
                        var innerResponseCode = valueElements.FirstOrDefault(v =>
                            v.Attribute(NAME_ATTRIBUTE_NAME)?.Value == INNER_ERROR_RESPONSE_CODE_VALUE)?.Value;
                        if (!string.IsNullOrEmpty(innerMessage))
                        {
                            messageBuilder.Append($" with inner message text{innerMessage}");
                        }

                        if (!string.IsNullOrEmpty(innerResponseCode))
                        {
                            messageBuilder.Append($" with inner response code{innerResponseCode}");
                        }
                    }
                }

                _logger.Warn(messageBuilder);
                // The same text is logged as a warning and then thrown, so callers see the
                // response code and any inner code in the exception message.
                throw new ExchangeWSImporterException(messageBuilder.ToString());
            }

            return documentResponse;
        }


        public static ItemId GetItemIdFromResponse(XDocument documentResponse)
        {
            // Takes the first ItemId anywhere in the document; in a response with several items,
            // that is the first item's.
            var itemIdElement = documentResponse.Descendants(XName.Get(ITEM_ID_ELEMENT_NAME, TYPES_NAMESPACE))
                .FirstOrDefault();

            if (itemIdElement == null)
            {
                throw new ExchangeWSImporterException("Exchange did not return Item Id or the response is not in the expected format");
            }

            // The Id and ChangeKey attributes are read directly, so the element must carry both.
            return new ItemId(itemIdElement.Attribute(ID_ATTRIBUTE_NAME).Value,
                itemIdElement.Attribute(CHANGE_KEY_ATTRIBUTE_NAME).Value);
        }

    }
}
