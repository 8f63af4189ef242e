/*
 * Exception type the Outlook IMAP exporter returns from GetExporterException. It offers an empty
 * constructor, one taking a message, and one taking a message with an inner exception.
 */
using System;

namespace mireza.Migration.Imap
{
    public class OutlookExporterException : Exception
    {
        public OutlookExporterException()
        {
        }

        public OutlookExporterException(string message)
            : base(message)
        {
        }

        public OutlookExporterException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
