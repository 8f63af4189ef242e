/*
 * An exception that forwards its message and inner exception unchanged to Exception; the protected
 * constructor rebuilds an instance from serialized data.
 */
using System;
using System.Runtime.Serialization;
using mireza.Common.Exceptions;

namespace mireza.Common
{
    [Serializable]
    public class InvalidKeyFileException : Exception
    {
        public InvalidKeyFileException() { }
        
        public InvalidKeyFileException(string message) : base(message) { }
        
        public InvalidKeyFileException(string message, Exception innerException) : base(message, innerException) { }
        
        protected InvalidKeyFileException(
        SerializationInfo info,
        StreamingContext context) : base(info, context) { }
   }
}
