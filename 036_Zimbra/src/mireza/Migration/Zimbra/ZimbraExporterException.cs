/*
 * Exception for export failures; constructors taking a message pass it through
 * ExceptionMessageBuilder.BuildExportException first, while the parameterless and serialization
 * constructors leave the message as the base class builds it.
 */
using System;
using System.Runtime.Serialization;
using mireza.Common.Exceptions;

namespace mireza.Migration.Zimbra
{
    [Serializable]
    public class ZimbraExporterException : Exception
    {
        public ZimbraExporterException() { }
        public ZimbraExporterException(string message) : base(ExceptionMessageBuilder.BuildExportException(message)) { }
        public ZimbraExporterException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildExportException(message), innerException) { }
        protected ZimbraExporterException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}
