/*
 * Turns a Zimbra SOAP fault response into an exception. The constructor that takes a response
 * string puts the fault detail into the message and the error code into ErrorCode. Both helpers
 * parse the response as XML, and if parsing fails or no match is found they return the raw
 * response.
 */
namespace mireza.Migration.Zimbra
{
    using System;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// This exception carries the fault message and the error code
    /// read from a soap formatted response
    /// </summary>
    public class SoapException: Exception
    {
        string _code;
        public SoapException() : base() { }
        
        /// <summary>
        /// The detail string is parsed twice, once here for the text and once below for the code.
        /// For example, "Request failed" becomes "Request failed\n" followed by the Detail text.
        /// </summary>
        public SoapException(string message,string detail): base(string.Format("{0}\n{1}",message, GetMessageFromSoapResponse(detail)))
        {
            _code = GetCodeFromSoapResponse(detail);
        }
        public SoapException(string message, Exception innerException) : base(message, innerException) { }

        public string ErrorCode
        {
            get
            {
                return _code;
            }
        }
        /// <summary>
        /// If ErrorCode is "X", this reads "&lt;base message&gt; Code:X". The other constructors
        /// leave the code null, so their message is unchanged.
        /// </summary>
        public override string Message
        {
            get
            {
                if(!String.IsNullOrEmpty(_code))
                    return string.Format("{0} Code:{1}",base.Message, _code);

                return base.Message;

            }
        }
        /// <summary>
        /// Returns the Detail text of the first Fault element in urn:zimbraService, or null if that
        /// Fault has no Detail. Any parse error is swallowed.
        /// </summary>
        public static string GetMessageFromSoapResponse(string resp)
        {
            try
            {
                XDocument doc = XDocument.Parse(resp);
                var ns = XNamespace.Get("urn:zimbraService");
                foreach (var element in doc.Descendants(ns + "Fault").Select(d => (string)d.Element(ns + "Detail")))
                {
                    return element;
                }
            }
            catch (Exception)
            {
            }
            return resp;
         }
        /// <summary>
        /// Returns the Value of the first Code element in urn:zimbra. If none is found, the whole
        /// response becomes the code.
        /// </summary>
        public static string GetCodeFromSoapResponse(string resp)
        {
            try
            {
                XDocument doc = XDocument.Parse(resp);
                XNamespace ns = "urn:zimbra";
                foreach (var element in doc.Descendants(ns + "Code").Select(d => (string)d.Element(ns + "Value")))
                {
                    return element;
                }
            }
            catch (Exception)
            {
            }
            return resp;
        }

    }
}
