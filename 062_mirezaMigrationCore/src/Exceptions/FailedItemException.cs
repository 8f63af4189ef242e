/*
 * Exception for a failed item. Both message constructors format the text with
 * ExceptionMessageBuilder.BuildImportException, and the two-argument one also keeps the inner
 * exception as the cause.
 */
using System;
using System.Runtime.Serialization;

using mireza.Common.Exceptions;

namespace mireza.Migration.Core.Exceptions
{
    [Serializable()]
    public class FailedItemException : System.Exception
    {
        #region Constructors

        public FailedItemException()
        { }

        public FailedItemException(string message)
            : base(ExceptionMessageBuilder.BuildImportException(message))
        { }

        public FailedItemException(string message, System.Exception innerException)
            : base(ExceptionMessageBuilder.BuildImportException(message),
                    innerException)
        { }

        /// <summary>
        /// Deserialization restores the stored message without rebuilding it.
        /// </summary>
        protected FailedItemException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }

        #endregion Constructors
    }
}
