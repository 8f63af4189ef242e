/*
 * An exception whose given message is first rebuilt by
 * ExceptionMessageBuilder.BuildExportException, with or without an inner exception; the protected
 * constructor restores an instance during deserialization.
 */
using System;
using System.Runtime.Serialization;
using mireza.Common.Exceptions;

namespace mireza.Common
{
    [Serializable]
    public class InternalObjectException : Exception
    {
        public InternalObjectException() { }
        
        public InternalObjectException(string message) : base(ExceptionMessageBuilder.BuildExportException(message)) { }
        
        public InternalObjectException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildExportException(message), innerException) { }
        
        protected InternalObjectException(
        SerializationInfo info,
        StreamingContext context) : base(info, context) { }
   }
}
