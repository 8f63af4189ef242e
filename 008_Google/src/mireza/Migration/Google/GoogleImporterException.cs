/*
 * Exception subclass with no members of its own; each constructor passes its message and inner
 * cause straight to Exception.
 */
using System;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Having no access modifier makes this class internal, so only code in the same assembly can
    /// use it.
    /// </summary>
    class GoogleImporterException : Exception
    {
        public GoogleImporterException() : base()
        {
        }

        public GoogleImporterException(string message)
            :base(message)
        {
        }

        public GoogleImporterException(string message, Exception inner)
            : base (message, inner)
        {
        }
    }
}
