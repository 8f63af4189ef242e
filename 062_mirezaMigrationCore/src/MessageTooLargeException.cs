/*
 * An exception whose message constructors pass the text through
 * ExceptionMessageBuilder.BuildExportException, so Message holds the builder's output rather than
 * the raw text. The parameterless constructor keeps the default message. The protected constructor
 * restores an instance from serialized data, which the [Serializable] type needs.
 */
namespace mireza.Migration.Core
{
    using System;
    using System.Runtime.Serialization;

    using mireza.Common.Exceptions;

    [Serializable]
    public class MessageTooLargeException : Exception
    {
        #region Public Constructors

        public MessageTooLargeException()
        {
        }

        public MessageTooLargeException(string message)
            : base(
                ExceptionMessageBuilder.BuildExportException(message))
        {
        }

        public MessageTooLargeException(string message, Exception innerException)
            : base(
                ExceptionMessageBuilder.BuildExportException(message), innerException)
        {
        }

        protected MessageTooLargeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion Public Constructors
    }
}
