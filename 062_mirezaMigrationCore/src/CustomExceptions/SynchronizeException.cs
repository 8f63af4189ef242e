/*
 * Carries only a message and an optional inner exception; its value is its type, which catch
 * clauses can single out, and the protected constructor supports deserialization.
 */
using System;

namespace mireza.Migration.Core.CustomExceptions
{
    [Serializable]
    public class SynchronizeException : Exception
    {
        public SynchronizeException()
        {
        }

        public SynchronizeException(string message)
            : base(message)
        {
        }

        public SynchronizeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected SynchronizeException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
