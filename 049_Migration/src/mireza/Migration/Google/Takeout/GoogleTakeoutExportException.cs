using System;
using System.Runtime.Serialization;

namespace mireza.Migration.Google.Takeout
{
    /// <summary>
    ///   Exception raised due to error while migrating Google Takeout Mbox files
    /// </summary>
    [Serializable]
    public class GoogleTakeoutExportException : Exception
    {
        /// <summary>
        /// Google Takeout Migration Exception
        /// </summary>
        public GoogleTakeoutExportException() { }

        /// <summary>
        /// Google Takeout Migration Exception
        /// </summary>
        /// <param name="message">Error Message</param>
        public GoogleTakeoutExportException(string message) : base(message) { }

        /// <summary>
        /// Google Takeout Migration Exception
        /// </summary>
        /// <param name="message">Error Message</param>
        /// <param name="innerException">Inner Exception</param>
        public GoogleTakeoutExportException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Google Takeout Migration Exception
        /// </summary>
        /// <param name="info">SerializationInfo</param>
        /// <param name="context">StreamingContext</param>
        protected GoogleTakeoutExportException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
