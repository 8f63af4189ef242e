/*
 * Exception subclass adding no fields or behavior of its own; each constructor forwards its
 * message and inner exception to the matching Exception constructor.
 */
using System;

namespace mireza.Migration.Core
{
    public class HashedStreamException : Exception
    {
        public HashedStreamException()
        {
        }

        public HashedStreamException(string message)
            : base(message)
        {
        }

        public HashedStreamException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds an instance from serialized state, so runtime serialization can deserialize
        /// this exception.
        /// </summary>
        protected HashedStreamException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }

    }
}
