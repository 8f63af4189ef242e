/*
 * An exception with no extra members that passes message and inner exception to Exception as
 * given; the protected constructor rebuilds it from serialized data.
 */
using System;
using System.Runtime.Serialization;
using mireza.Common.Exceptions;

namespace mireza.Common
{
    [Serializable]
    public class MigrationHistoryClearingException : Exception
    {
        public MigrationHistoryClearingException() { }
        
        public MigrationHistoryClearingException(string message) : base(message) { }
        
        public MigrationHistoryClearingException(string message, Exception innerException) : base(message, innerException) { }
        
        protected MigrationHistoryClearingException(
        SerializationInfo info,
        StreamingContext context) : base(info, context) { }
   }
}
