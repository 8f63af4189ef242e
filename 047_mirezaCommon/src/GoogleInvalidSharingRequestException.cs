/*
 * An exception type with the usual message and inner-exception constructors. It is marked
 * serializable and has the protected constructor that rebuilds an instance from SerializationInfo.
 */
using System;
using System.Runtime.Serialization;

namespace mireza.Common
{
    [Serializable]
    public class GoogleInvalidSharingRequestException : Exception
    {
        public GoogleInvalidSharingRequestException()
        {
        }

        public GoogleInvalidSharingRequestException(string message) : base(message)
        {
        }

        public GoogleInvalidSharingRequestException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected GoogleInvalidSharingRequestException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
