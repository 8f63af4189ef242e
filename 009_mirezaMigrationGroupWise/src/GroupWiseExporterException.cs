/*
 * Declares an internal exception type whose three constructors each pass their message and cause
 * to the base Exception.
 */
using System;

namespace mireza.Migration.GroupWise
{
    /// <summary>
    /// Exception class
    /// </summary>
    internal class GroupWiseExporterException : Exception
    {
        public GroupWiseExporterException()
        {
        }

        public GroupWiseExporterException(String message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the causing exception as InnerException, so its type and stack trace stay visible.
        /// </summary>
        public GroupWiseExporterException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
