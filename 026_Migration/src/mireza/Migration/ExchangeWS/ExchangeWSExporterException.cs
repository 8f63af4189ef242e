using System;
using System.Runtime.Serialization;

using mireza.Common.Exceptions;

namespace mireza.Migration.ExchangeWS
{
    /// <summary>Exception type for exceptions in Exchange WS operations.</summary>
    [Serializable]
    public class ExchangeWSExporterException : Exception
    {
        /// <summary>
        /// Initializes a new ExchangeWSExporterException instance.
        /// </summary>
        public ExchangeWSExporterException() { }

        /// <summary>
        /// Initializes a new ExchangeWSExporterException instance with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public ExchangeWSExporterException(string message) : base(ExceptionMessageBuilder.BuildExportException(message)) { }

        /// <summary>
        /// Initializes a new ExchangeWSExporterException instance with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception. </param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public ExchangeWSExporterException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildExportException(message), innerException) { }

        /// <summary>
        /// Initializes a new ExchangeWSExporterException instance with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
        protected ExchangeWSExporterException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
