/*
 * Represents a failed Zimbra SOAP call, pulling a readable message and an error code out of the
 * SOAP fault XML when one is supplied and appending the code to Message.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace mireza.Migration.Zimbra
{
    [Serializable]
    public class SoapException : Exception
    {
        string errorCode;

        public SoapException() { }

        /// <summary>
        /// The detail text is parsed twice, once for the message and once for the code; if it is
        /// not XML or lacks the expected elements, both helpers fall back to the raw detail string.
        /// </summary>
        public SoapException(string message, string detail) : base(String.Format("{0}: {1}", message, GetMessageFromSoapResponse(detail))) 
        { 
            errorCode = GetCodeFromSoapResponse(detail); 
        }

        public SoapException(string message, Exception innerException) : base(message, innerException) { }

        public SoapException(string message) : base(message) { }

        protected SoapException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

	    public string ErrorCode {
		    get {return errorCode;}
	    }

	    public override string Message {
		    get {
			    if (!String.IsNullOrEmpty(errorCode))
			    {
				    return String.Format("{0} ({1})", base.Message, errorCode);
			    }

			    return base.Message;
		    }
	    }

	    /// <summary>
	    /// Returns the Message child of the first urn:zimbra Code element, or null if that element
	    /// has no Message child; parse errors are swallowed and the input is returned unchanged.
	    /// </summary>
	    public static string GetMessageFromSoapResponse(string resp)
        {
            try
            {
                XNamespace ns = XNamespace.Get("urn:zimbra");
                XDocument doc = XDocument.Parse(resp);
                var elements = doc.Descendants(ns + "Code")
                                    .Select(node => ((string)node.Element(ns + "Message")));

                foreach (var element in elements)
                {
                    return element;
                }
            }
            catch (Exception) { }

            return resp;
        }

        /// <summary>
        /// Same pattern as above, but reads the Code child of the first Error element.
        /// </summary>
        public static string GetCodeFromSoapResponse(string resp)
        {
            try
            {
                XNamespace ns = "urn:zimbra";
                XDocument doc = XDocument.Parse(resp);
                var elements = doc.Descendants(ns + "Error")
                                    .Select(node => ((string)node.Element(ns + "Code")));

                foreach (var element in elements)
                {
                    return element;
                }
            }
            catch (Exception) { }

            return resp;
        }
    }
}
