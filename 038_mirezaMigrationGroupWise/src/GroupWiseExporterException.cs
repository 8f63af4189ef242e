using mireza.Common.Exceptions;

using System;

#if (!NETSTANDARD1_6)
using System.Runtime.Serialization;
#endif

namespace mireza.Migration.GroupWise
{
    [Serializable]
    internal class GroupWiseExporterException : Exception
    {
#region Public Constructors

        public GroupWiseExporterException()
        {
        }

        public GroupWiseExporterException(string message)
            : base(ExceptionMessageBuilder.BuildExportException(message))
        {
        }

        public GroupWiseExporterException(string message, Exception innerException)
            : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
        {
        }
#if (!NETSTANDARD1_6)
        protected GroupWiseExporterException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
#endif

#endregion Public Constructors
    }
}
