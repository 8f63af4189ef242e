/*
 * Exception raised when scanning a Zimbra environment fails, such as when a user's account cannot
 * be resolved or folders cannot be loaded, with the standard constructors including serialization.
 */
using System;
using System.Runtime.Serialization;

namespace mireza.Migration.Zimbra.EnvironmentScan
{

    [Serializable]
    public class ZimbraEnvironmentScanException : Exception
    {
        public ZimbraEnvironmentScanException() { }
        public ZimbraEnvironmentScanException(string message) : base(message) { }
        public ZimbraEnvironmentScanException(string message, Exception innerException) : base(message, innerException) { }
        protected ZimbraEnvironmentScanException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}
