/*
 * Declares an Exception subclass with no extra state; each constructor passes its optional message
 * and inner exception to the base.
 */
using System;

namespace mireza.Migration.Box
{
    public class BoxFolderNotFoundException : Exception
    {
        public BoxFolderNotFoundException()
        {
        }

        public BoxFolderNotFoundException(string message) : base(message)
        {
        }

        /// <summary>
        /// The cause is kept as InnerException, so its stack trace survives wrapping.
        /// </summary>
        public BoxFolderNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
