/*
 * Defines an internal exception type whose three constructors pass an optional message and inner
 * exception on to Exception.
 */
using System;

namespace mireza.Migration.Google
{
    internal class DocumentImporterException : Exception
    {
        public DocumentImporterException()
        {
        }

        public DocumentImporterException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the original cause reachable through InnerException.
        /// </summary>
        public DocumentImporterException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
