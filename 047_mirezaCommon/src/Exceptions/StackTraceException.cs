using System.Runtime.Serialization;

namespace mireza.Common.Exceptions
{
    /// <summary>
    /// An exception that carries, besides its inner exception, the stack trace text of where it
    /// was caught, for errors whose own trace stops inside a provider.
    /// </summary>
    [Serializable]
    public class StackTraceException : Exception
    {
        private readonly string _stackTrace;

        public StackTraceException(string message, Exception innerException, string stackTrace) : base(message, innerException)
        {
            _stackTrace = stackTrace;
        }

        protected StackTraceException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            _stackTrace = info.GetString(nameof(StackTrace));
        }

        public override string StackTrace => _stackTrace ?? base.StackTrace;

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(StackTrace), _stackTrace);
        }
    }
}
