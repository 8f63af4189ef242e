/*
 * Exception that signals a token could not be found. It offers the standard exception constructors
 * and is marked serializable, so it can be carried across serialization boundaries.
 */
using System;

namespace mireza.Migration.SharePoint.Common.Authentication
{
    [Serializable]
    public class TokenNotFoundException : Exception
    {
        public TokenNotFoundException()
        {
        }

        public TokenNotFoundException(string message) : base(message)
        {
        }

        public TokenNotFoundException(string message, Exception inner): base (message, inner)
        {
        }

        /// <summary>
        /// Deserialization constructor that the runtime's serialization uses to rebuild the
        /// exception.
        /// </summary>
        protected TokenNotFoundException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
        : base(info, context)
        { }
    }
}
