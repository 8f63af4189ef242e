/*
 * An exception type with the standard constructor set (none, message, message plus inner
 * exception) and the protected one that rebuilds it from SerializationInfo, so it can be caught on
 * its own.
 */
using System;

namespace mireza.Migration.Core.CustomExceptions
{
    [Serializable]
    public class ObtainTokenAccessException : Exception
    {
        public ObtainTokenAccessException()
        {
        }

        public ObtainTokenAccessException(string message)
            : base(message)
        {
        }

        public ObtainTokenAccessException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ObtainTokenAccessException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
