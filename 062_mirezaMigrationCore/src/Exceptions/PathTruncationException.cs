/*
 * Exception for path truncation. Message text is wrapped by
 * ExceptionMessageBuilder.BuildImportException, and the two-argument form also carries the
 * underlying exception as InnerException.
 */
using System;
using System.Runtime.Serialization;

using mireza.Common.Exceptions;

namespace mireza.Migration.Core.Exceptions
{
    [Serializable()]
    public class PathTruncationException : System.Exception
    {
        #region Constructors

        /// <summary>
        /// Keeps the base default message.
        /// </summary>
        public PathTruncationException()
        { }

        public PathTruncationException(string message)
            : base(ExceptionMessageBuilder.BuildImportException(message))
        { }

        public PathTruncationException(string message, System.Exception innerException)
            : base(ExceptionMessageBuilder.BuildImportException(message),
                    innerException)
        { }

        /// <summary>
        /// Deserialization restores the stored message without rebuilding it.
        /// </summary>
        protected PathTruncationException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }

        #endregion Constructors
    }
}
