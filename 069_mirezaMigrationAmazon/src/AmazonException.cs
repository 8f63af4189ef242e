/*
 * Defines the exception type for this Amazon migration code. It has the three usual constructors
 * plus the protected serialization constructor that runtime serialization of a [Serializable]
 * exception calls.
 */
using System;
using System.Runtime.Serialization;

namespace mireza.Migration.Amazon
{
	[Serializable]
    public class AmazonException : Exception
    {
        public AmazonException()
        {
        }

        public AmazonException(string message) : base(message)
        {
        }

        public AmazonException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected AmazonException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
