/*
 * Thrown by the IMAP export code. A given message passes through
 * ExceptionMessageBuilder.BuildExportException before reaching Exception; the parameterless form
 * keeps the default message.
 */
using System;
using mireza.Common.Exceptions;

namespace mireza.Migration.Imap
{
    [Serializable]
    public class ImapExporterException : Exception
    {
        public ImapExporterException()
            : base()
        {
        }

        public ImapExporterException(string message)
            : base(ExceptionMessageBuilder.BuildExportException(message))
        {
        }

        public ImapExporterException(string message, Exception innerException)
            : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
        {
        }
    }
}
