/*
 * Exception type for Zimbra export failures. It can be created empty, with a message, or with a
 * message and an inner cause.
 */
namespace mireza.Migration.Zimbra
{
    using System;
    public class ZimbraExporterException : Exception
    {
        public ZimbraExporterException():base() { }
        public ZimbraExporterException(string message) : base(message) { }
        public ZimbraExporterException(string message, Exception innerException) : base(message, innerException) { }
    }
}
