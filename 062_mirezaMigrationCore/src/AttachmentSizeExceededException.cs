/*
 * Exception for attachments that exceed a size limit. The constructors that take a message pass it
 * through ExceptionMessageBuilder.BuildExportException before handing it to Exception. The
 * parameterless and serialization constructors do not.
 */
using mireza.Common.Exceptions;
using System;
using System.Runtime.Serialization;

namespace mireza.Migration.Core
{
    [Serializable]
    public class AttachmentSizeExceededException : Exception
    {
        public AttachmentSizeExceededException()
            : base()
        {
        }

        public AttachmentSizeExceededException(string message)
            : base(ExceptionMessageBuilder.BuildExportException(message))
        {

        }

        public AttachmentSizeExceededException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
        {
        }


        protected AttachmentSizeExceededException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
