/*
 * A distinct exception type that adds nothing to Exception except its own type, so callers can
 * catch it apart from others; the protected constructor lets it be rebuilt from serialized data.
 */
using System;

namespace mireza.Migration.Core.CustomExceptions
{
    [Serializable]
    public class ConfigurationCheckException : Exception
    {
        public ConfigurationCheckException()
        {
        }

        public ConfigurationCheckException(string message)
            : base(message)
        {
        }

        public ConfigurationCheckException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ConfigurationCheckException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
