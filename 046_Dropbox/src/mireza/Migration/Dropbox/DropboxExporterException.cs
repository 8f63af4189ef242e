using mireza.Common.Exceptions;
using System;
using System.Runtime.Serialization;

namespace mireza.Migration.Dropbox
{

    /// <summary>
    /// Represents an Dropbox Export Exception that can be throw if any error encountered during export Process
    /// </summary>
    [Serializable]
    public class DropboxExporterException : Exception
    {
        public DropboxExporterException()
        {
        }

        /// <summary>
        /// The message is passed through the export message builder first, so Message is not the
        /// raw text given here.
        /// </summary>
        public DropboxExporterException(string message) : base(ExceptionMessageBuilder.BuildExportException(message))
        {
        }

        public DropboxExporterException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
        {
        }

        /// <summary>
        /// Serialization constructor, needed so the exception can be serialized and restored.
        /// </summary>
        protected DropboxExporterException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
