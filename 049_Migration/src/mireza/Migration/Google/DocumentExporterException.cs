/*
 * Exception for document export failures. The constructors that take a message first pass it
 * through ExceptionMessageBuilder.BuildExportException, then hand it to Exception. The
 * parameterless and serialization constructors keep the base behaviour.
 */
using System;
using System.Runtime.Serialization;
using mireza.Common.Exceptions;

namespace mireza.Migration.Google
{
    [Serializable]
    public class DocumentExporterException : Exception, ISerializable
    {
        public DocumentExporterException()
        { }

        public DocumentExporterException(string message)
            : base(ExceptionMessageBuilder.BuildExportException(message))
        { }

        public DocumentExporterException(string message, Exception innerException)
            : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
        { }

        protected DocumentExporterException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
