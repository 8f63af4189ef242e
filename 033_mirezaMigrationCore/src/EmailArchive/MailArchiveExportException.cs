/*
 * Exception for mail archive export failures; its message constructors pass the text through
 * ExceptionMessageBuilder.BuildExportException before storing it.
 */
using System;
using System.Runtime.Serialization;

namespace mireza.Migration.Core.EmailArchive
{
    using mireza.Common.Exceptions;

    [Serializable]
    public class MailArchiveExportException : Exception
    {
        /// <summary>
        /// Leaves the message unformatted.
        /// </summary>
        public MailArchiveExportException()
        { }

        public MailArchiveExportException(string message)
            : base(ExceptionMessageBuilder.BuildExportException(message))
        {
        }

        public MailArchiveExportException(string message, Exception innerException)
            : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
        {
        }

        /// <summary>
        /// Needed to deserialize this serializable type.
        /// </summary>
        protected MailArchiveExportException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
