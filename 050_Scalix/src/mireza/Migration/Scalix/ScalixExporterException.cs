/*
 * Exception raised for Scalix export failures. The message constructors pass their text through
 * ExceptionMessageBuilder.BuildExportException, and the protected constructor supports
 * serialization.
 */
using System;
using System.Runtime.Serialization;
using mireza.Common.Exceptions;

namespace mireza.Migration.Scalix
{
    [Serializable()]
    public class ScalixExporterException : Exception
    {
        public ScalixExporterException() : base()
        {
        }

        public ScalixExporterException(string message)
            : base(ExceptionMessageBuilder.BuildExportException(message))
        {
        }

        public ScalixExporterException(string message, Exception innerException): base(ExceptionMessageBuilder.BuildExportException(message), innerException)
        {
        }

        protected ScalixExporterException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
