/*
 * Exception type for Yahoo export failures. It can be built empty, from a message, or from a
 * message with an inner exception.
 */
using System;

namespace mireza.Migration.Imap
{
    public class YahooExporterException : Exception
    {
        public YahooExporterException()
        {
        }

        public YahooExporterException(string message)
            : base(message)
        {
        }

        public YahooExporterException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
