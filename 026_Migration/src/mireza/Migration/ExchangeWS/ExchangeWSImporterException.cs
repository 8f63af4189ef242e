using System;
using System.Runtime.Serialization;

using mireza.Common.Exceptions;

namespace mireza.Migration.ExchangeWS
{
    /// <summary>Exception type for exceptions in Exchange WS operations.</summary>
    [Serializable]
    public class ExchangeWSImporterException : Exception
    {
        /// <summary>
        /// Initializes a new ExchangeWSImporterException instance.
        /// </summary>
        public ExchangeWSImporterException() { }

        /// <summary>
        /// Initializes a new ExchangeWSImporterException instance with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public ExchangeWSImporterException(string message) : base( ExceptionMessageBuilder.BuildImportException( message) ) { }

        /// <summary>
        /// Initializes a new ExchangeWSImporterException instance with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception. </param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public ExchangeWSImporterException(string message, Exception innerException) : base( ExceptionMessageBuilder.BuildImportException( message), innerException) { }

        /// <summary>
        /// Initializes a new ExchangeWSImporterException instance with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
        protected ExchangeWSImporterException( SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
