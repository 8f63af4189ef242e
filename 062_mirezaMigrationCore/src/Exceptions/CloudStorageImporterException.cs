/*
 * Exception for cloud storage import failures. The constructors that take a message pass the text
 * through ExceptionMessageBuilder.BuildImportException before it reaches System.Exception, while
 * the parameterless one keeps the base default message.
 */
using System;
using System.Runtime.Serialization;

using mireza.Common.Exceptions;

namespace mireza.Migration.Core.Exceptions
{
    [Serializable()]
    public class CloudStorageImporterException : System.Exception
    {
        #region Constructors

        public CloudStorageImporterException()
        { }

        public CloudStorageImporterException(string message)
            : base(ExceptionMessageBuilder.BuildImportException(
                  message))
        { }

        public CloudStorageImporterException(string message, System.Exception innerException) : base(ExceptionMessageBuilder.BuildImportException(
                message),
                innerException)
        { }

        /// <summary>
        /// Deserialization restores the stored message without rebuilding it.
        /// </summary>
        protected CloudStorageImporterException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }

        #endregion Constructors
    }
}
