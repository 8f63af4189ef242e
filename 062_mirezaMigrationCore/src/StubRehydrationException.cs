/*
 * Exception thrown by StubRehyrator when the status check or a stub content fetch fails; it adds
 * only the standard constructors, the serialization one included.
 */
using System;
using System.Runtime.Serialization;

namespace mireza.Migration.Core
{
    [Serializable]
    public class StubRehydrationException : Exception
    {
        public StubRehydrationException() { }
        public StubRehydrationException(string message) : base(message) { }
        public StubRehydrationException(string message, Exception innerException) : base(message, innerException) { }
        protected StubRehydrationException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) { }
    }
}
