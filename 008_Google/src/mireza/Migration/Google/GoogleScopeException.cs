/*
 * Defines an exception type with no members of its own; each of its three constructors passes its
 * arguments unchanged to Exception.
 */
using System;

namespace mireza.Migration.Google
{
    public class GoogleScopeException : Exception
    {
        public GoogleScopeException() : base() { }
        public GoogleScopeException(string message) : base(message) { }
        public GoogleScopeException(string message, Exception innerException) : base(message, innerException) { }
    }
}
