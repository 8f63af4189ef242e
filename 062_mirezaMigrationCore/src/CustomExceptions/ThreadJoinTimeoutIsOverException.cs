/*
 * A plain Exception subclass marked Serializable; all four constructors forward to the base, with
 * the protected one restoring state from SerializationInfo, so throwing code can be caught by this
 * type alone.
 */
using System;

namespace mireza.Migration.Core.CustomExceptions
{
    [Serializable]
    public class ThreadJoinTimeoutIsOverException : Exception
    {
        public ThreadJoinTimeoutIsOverException()
        {
        }

        public ThreadJoinTimeoutIsOverException(string message)
            : base(message)
        {
        }

        public ThreadJoinTimeoutIsOverException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ThreadJoinTimeoutIsOverException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
