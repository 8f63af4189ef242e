using System;
using System.Runtime.Serialization;

namespace mireza.Common
{
    /// <summary>
    /// Database exception class.
    /// </summary>
    [Serializable]
    public class DatabaseException
        : Exception
    {
        /// <summary>
        /// Database Exception constructor.
        /// </summary>
        public DatabaseException()
            :base()
        {

        }

        /// <summary>
        /// Database Exception constructor with message.
        /// </summary>
        public DatabaseException(string message)
            : base(message)
        {

        }

        /// <summary>
        /// Database Exception constructor with message and inner exception.
        /// </summary>
        public DatabaseException(string message, Exception innerException)
            : base(message, innerException)
        {

        }


        /// <summary>
        /// Database Exception constructor with serialisation..
        /// </summary>
        protected DatabaseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }
}
