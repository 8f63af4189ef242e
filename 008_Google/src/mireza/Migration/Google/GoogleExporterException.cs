/*
 * Exception subclass whose constructors forward their arguments to the matching Exception
 * constructors, adding no state.
 */
using System;

namespace mireza.Migration.Google
{
    public class GoogleExporterException : Exception
    {
        public GoogleExporterException(): base()
        {
        }

        public GoogleExporterException(String message) : base(message)
        {

        }

        /// <summary>
        /// Keeps the original failure available through InnerException.
        /// </summary>
        public GoogleExporterException(String message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
