/*
 * An exception with no extra state that passes message and inner exception to Exception as given;
 * the protected constructor serves deserialization.
 */
using System;
using System.Runtime.Serialization;
using mireza.Common.Exceptions;

namespace mireza.Common
{
    [Serializable]
    public class InvalidSignatureException : Exception
    {
        public InvalidSignatureException() { }
        
        public InvalidSignatureException(string message) : base(message) { }
        
        public InvalidSignatureException(string message, Exception innerException) : base(message, innerException) { }
        
        protected InvalidSignatureException(
        SerializationInfo info,
        StreamingContext context) : base(info, context) { }
   }
}
