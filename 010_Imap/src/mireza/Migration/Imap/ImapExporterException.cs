/*
 * Exception type the generic IMAP exporter raises. It is also thrown for undefined authentication
 * and for empty user credentials.
 */
using System;

namespace mireza.Migration.Imap
{
    public class ImapExporterException : Exception
    {
        public ImapExporterException() { }

        public ImapExporterException(string message) : base(message) { }

        public ImapExporterException(string message, Exception innerException)
            : base(message, innerException) { }
    }
}
