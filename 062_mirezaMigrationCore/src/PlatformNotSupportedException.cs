using System;
using System.Runtime.Serialization;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Project type in mireza.Migration.Core, separate from
    /// System.PlatformNotSupportedException; the protected constructor supports serialization.
    /// </summary>
    [Serializable]
    public class PlatformNotSupportedException : Exception
    {
        /// <summary>The localisation key of the message that the portal shows for this exception.</summary>
        public string NotificationKey { get; set; }

        public PlatformNotSupportedException()
        {
        }

        public PlatformNotSupportedException(string message) : base(message)
        {
        }

        public PlatformNotSupportedException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected PlatformNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
