/*
 * An exception that forwards its message and inner exception unchanged to Exception; the protected
 * constructor supports deserialization.
 */
using System;
using System.Runtime.Serialization;
using mireza.Common.Exceptions;

namespace mireza.Common
{
    [Serializable]
    public class LicenseException : Exception
    {
        public LicenseException() { }
        
        public LicenseException(string message) : base(message) { }
        
        public LicenseException(string message, Exception innerException) : base(message, innerException) { }
        
        protected LicenseException(
        SerializationInfo info,
        StreamingContext context) : base(info, context) { }
   }
}
