/*
 * Signals a failure during Google export. The constructors that take a message pass it through
 * ExceptionMessageBuilder.BuildExportException before storing it. The protected constructor
 * supports deserialization.
 */
using mireza.Common.Exceptions;
using System;
using System.Runtime.Serialization;

namespace mireza.Migration.Google
{
    [Serializable]
    public class GoogleExporterException : Exception
    {
        public GoogleExporterException()
        {
        }

        public GoogleExporterException(string message) : base(ExceptionMessageBuilder.BuildExportException(message))
        {
        }

        public GoogleExporterException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
        {
        }

        protected GoogleExporterException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
