/*
 * Defines a serializable exception for the Graph item stream service. It formats any given message
 * with the export message builder, the same way the exporter exceptions do.
 */
using mireza.Common.Exceptions;
using System;
using System.Runtime.Serialization;

namespace mireza.Migration.SharePoint.Exceptions
{
    [Serializable]
    public class GraphItemStreamServiceException : Exception
    {
        public GraphItemStreamServiceException()
        {
        }

        public GraphItemStreamServiceException(string message)
            : base(ExceptionMessageBuilder.BuildExportException(message))
        {
        }

        public GraphItemStreamServiceException(string message, Exception innerException)
            : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
        {
        }

        /// <summary>
        /// The restored message is not passed through the builder again.
        /// </summary>
        protected GraphItemStreamServiceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
