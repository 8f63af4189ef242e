using System;
using System.Runtime.Serialization;
using mireza.Common.Exceptions;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Raised when an item or an account cannot be exported; the message is wrapped by the shared
    /// export message builder.
    /// </summary>
    [Serializable]
    public class ItemExportException : Exception
    {
        public ItemExportException()
        {
        }

        public ItemExportException(string message)
            : base(ExceptionMessageBuilder.BuildExportException(message))
        {
        }

        public ItemExportException(string message, Exception innerException)
            : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
        {
        }

        protected ItemExportException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
