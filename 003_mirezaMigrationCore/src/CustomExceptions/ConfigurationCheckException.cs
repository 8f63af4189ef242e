/*
 * Exception subclass adding no members, whose three constructors pass message and cause unchanged
 * to Exception, letting callers catch it separately.
 */
using System;

namespace mireza.Migration.Core.CustomExceptions
{
    public class ConfigurationCheckException : Exception
    {
        public ConfigurationCheckException()
        {
        }

        public ConfigurationCheckException(string message) : base(message)
        {
        }

        /// <summary>
        /// The cause becomes InnerException, keeping its stack trace when wrapped.
        /// </summary>
        public ConfigurationCheckException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
