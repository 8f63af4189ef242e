/*
 * Signals a failed Exchange management operation, for example GetUserList called while the session
 * flag is false. It provides the usual exception constructors plus the protected serialization one
 * that its Serializable attribute expects.
 */
using System;
using System.Runtime.Serialization;

namespace mireza.Migration.ExchangeWS
{
    [Serializable]
    public class ExchangeServerException : Exception
    {
        public ExchangeServerException()
        {
        }

        public ExchangeServerException(string message)
            : base(message)
        {
        }

        public ExchangeServerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ExchangeServerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
