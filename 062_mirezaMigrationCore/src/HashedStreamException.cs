/*
 * Exception that can carry a computed hash for reporting. Only the message-and-hash constructor
 * sets CalculatedHash; every other constructor leaves it as an empty string.
 * GetCustomExceptionValue returns the hash through ICustomExceptionValueProvider.
 */
using mireza.Common.Exceptions;
using System;

namespace mireza.Migration.Core
{
    [Serializable]
    public class HashedStreamException : Exception, ICustomExceptionValueProvider
    {
        public HashedStreamException()
        {
        }

        public HashedStreamException(string message)
            : base(message)
        {
        }

        public HashedStreamException(string message, string calculatedHash)
           : base(message)
        {
            this.CalculatedHash = calculatedHash;
        }

        public HashedStreamException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected HashedStreamException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        private string calculatedHash = string.Empty;

        public string CalculatedHash
        {
            get { return calculatedHash; }
            // The setter is private, so the hash can only be set at construction.
            private set
            {
                calculatedHash = value;
            }
        }

        public object GetCustomExceptionValue()
        {
            return CalculatedHash;
        }
    }
}
