using System;
using System.Runtime.Serialization;

namespace mireza.Common
{
    /// <summary>
    /// Downloaded content whose hash differs from the one the storage recorded for it. It is
    /// serializable, and the message is kept unchanged.
    /// </summary>
    [Serializable]
    public class HashMismatchException : Exception
    {
        public HashMismatchException() { }

        public HashMismatchException(string message) : base(message) { }

        public HashMismatchException(string message, Exception innerException) : base(message, innerException) { }

        protected HashMismatchException(
        SerializationInfo info,
        StreamingContext context) : base(info, context) { }
    }
}
