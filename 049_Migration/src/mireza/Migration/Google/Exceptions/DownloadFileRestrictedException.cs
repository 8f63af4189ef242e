/*
 * Signals a Google Drive file whose download is disabled; the message constructors pass the text
 * through ExceptionMessageBuilder.BuildExportException, so Message holds that built text rather
 * than the raw string.
 */
using mireza.Common.Exceptions;
using System;

namespace mireza.Migration.Google.Exceptions
{
    /// <summary>
    /// error due to google drive has disabled the file from downloading
    /// </summary>
    [Serializable]
    public class DownloadFileRestrictedException : Exception
    {
        public DownloadFileRestrictedException()
        {
        }

        public DownloadFileRestrictedException(string message) : base(ExceptionMessageBuilder.BuildExportException(message))
        {
        }

        public DownloadFileRestrictedException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data as stored, without passing the message
        /// through the builder again.
        /// </summary>
        protected DownloadFileRestrictedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
