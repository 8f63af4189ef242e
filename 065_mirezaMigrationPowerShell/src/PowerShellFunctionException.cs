/*
 * Exception type for PowerShell function failures, with the standard constructors and
 * serialization support.
 */
using System;
using System.Runtime.Serialization;

namespace mireza.Migration.PowerShell
{
    [Serializable]
    public class PowerShellFunctionException : Exception
    {
        public PowerShellFunctionException() { }
        public PowerShellFunctionException(string message) : base(message) { }
        public PowerShellFunctionException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Used when an instance is deserialized.
        /// </summary>
        protected PowerShellFunctionException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}
