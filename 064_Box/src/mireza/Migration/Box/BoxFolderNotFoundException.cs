/*
 * Marks a Box request that hit a missing folder; both message-taking constructors pass the text
 * through ExceptionMessageBuilder.BuildExportException before the base Exception stores it, while
 * the serialization constructor restores state unchanged.
 */
using mireza.Common.Exceptions;
using System;
using System.Runtime.Serialization;

namespace mireza.Migration.Box
{
    [Serializable]
    public class BoxFolderNotFoundException : Exception
    {
        public BoxFolderNotFoundException()
        {
        }

        public BoxFolderNotFoundException(string message)
            : base(ExceptionMessageBuilder.BuildExportException(message))
        {
        }

        public BoxFolderNotFoundException(string message, Exception innerException)
            : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
        {
        }

        protected BoxFolderNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
