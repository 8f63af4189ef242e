/*
 * Exception for an oversized header. Messages go through
 * ExceptionMessageBuilder.BuildImportException, the same import formatting as the other exceptions
 * in this namespace, while the parameterless constructor keeps the base default message.
 */
using System;
using System.Runtime.Serialization;

using mireza.Common.Exceptions;

namespace mireza.Migration.Core.Exceptions
{
    [Serializable()]
    public class OversizedHeaderException : System.Exception
    {
        #region Constructors

        public OversizedHeaderException()
        { }

        public OversizedHeaderException(string message)
            : base(ExceptionMessageBuilder.BuildImportException(message))
        { }

        public OversizedHeaderException(string message, System.Exception innerException)
            : base(ExceptionMessageBuilder.BuildImportException(message),
                    innerException)
        { }

        /// <summary>
        /// Deserialization restores the stored message without rebuilding it.
        /// </summary>
        protected OversizedHeaderException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }

        #endregion Constructors
    }
}
