/*
 * Error raised by the Box user exporter for invalid user or platform settings. The message
 * constructors pass the text through ExceptionMessageBuilder.BuildExportException. The protected
 * constructor restores state for serialization, matching the [Serializable] attribute.
 */
using mireza.Common.Exceptions;
using System;
using System.Runtime.Serialization;

namespace mireza.Migration.Box.Exceptions
{
    [Serializable]
    public class BoxUserExporterException : Exception
    {
        public BoxUserExporterException()
        {
        }

        public BoxUserExporterException(string message)
            : base(ExceptionMessageBuilder.BuildExportException(message))
        {
        }

        public BoxUserExporterException(string message, Exception innerException)
            : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
        {
        }

        protected BoxUserExporterException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
