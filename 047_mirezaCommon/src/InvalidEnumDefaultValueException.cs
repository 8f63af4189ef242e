/*
 * An exception that adds no members, forwarding message and inner exception unchanged to
 * Exception, plus the protected constructor needed to rebuild it from serialized data.
 */
using System;
using System.Runtime.Serialization;
using mireza.Common.Exceptions;

namespace mireza.Common
{
    [Serializable]
    public class InvalidEnumDefaultValueException : Exception
    {
        public InvalidEnumDefaultValueException() { }
        
        public InvalidEnumDefaultValueException(string message) : base(message) { }
        
        public InvalidEnumDefaultValueException(string message, Exception innerException) : base(message, innerException) { }
        
        protected InvalidEnumDefaultValueException(
        SerializationInfo info,
        StreamingContext context) : base(info, context) { }
   }
}
