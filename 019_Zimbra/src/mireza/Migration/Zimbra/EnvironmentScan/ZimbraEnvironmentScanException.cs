/*
 * Exception type for failures during a Zimbra environment scan, holding a message and, optionally,
 * the exception that caused it.
 */
using System;


namespace mireza.Migration.Zimbra.EnvironmentScan
{
    public class ZimbraEnvironmentScanException : Exception
    {
        public ZimbraEnvironmentScanException(string message) : base(message) { }
        public ZimbraEnvironmentScanException(string message, Exception innerException) : base(message, innerException) { }
    }
}
