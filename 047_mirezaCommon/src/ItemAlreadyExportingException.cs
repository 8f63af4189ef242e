/*
 * An exception that adds nothing to Exception: message and inner exception are passed on
 * unchanged, and the protected constructor handles deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace mireza.Common
{
    [Serializable]
    public class ItemAlreadyExportingException : Exception
    {
        public ItemAlreadyExportingException() { }
        
        public ItemAlreadyExportingException(string message) : base(message) { }
        
        public ItemAlreadyExportingException(string message, Exception innerException) : base(message, innerException) { }
        
        protected ItemAlreadyExportingException(
        SerializationInfo info,
        StreamingContext context) : base(info, context) { }
   }
}
