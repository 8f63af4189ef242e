/*
 * An exception that passes its message and inner exception straight to the base class; the
 * protected constructor supports deserialization.
 */
using System;
using System.Runtime.Serialization;
using mireza.Common.Exceptions;

namespace mireza.Common
{
    [Serializable]
    public class InvalidEmailException : Exception
    {
        public InvalidEmailException() { }
        
        public InvalidEmailException(string message) : base(message) { }
        
        public InvalidEmailException(string message, Exception innerException) : base(message, innerException) { }
        
        protected InvalidEmailException(
        SerializationInfo info,
        StreamingContext context) : base(info, context) { }
   }
}
