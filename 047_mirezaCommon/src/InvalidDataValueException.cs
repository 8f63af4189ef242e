/*
 * An exception that hands its message and optional inner exception to Exception unchanged; the
 * protected constructor rebuilds an instance from serialized data.
 */
using System;
using System.Runtime.Serialization;
using mireza.Common.Exceptions;

namespace mireza.Common
{
    [Serializable]
    public class InvalidDataValueException : Exception
    {
        public InvalidDataValueException() { }
        
        public InvalidDataValueException(string message) : base(message) { }
        
        public InvalidDataValueException(string message, Exception innerException) : base(message, innerException) { }
        
        protected InvalidDataValueException(
        SerializationInfo info,
        StreamingContext context) : base(info, context) { }
   }
}
