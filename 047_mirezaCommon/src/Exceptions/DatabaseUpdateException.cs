using System.Runtime.Serialization;

namespace mireza.Common.Exceptions
{
    /// <summary>
    /// A database could not be brought to the schema this version needs.
    /// </summary>
    [Serializable]
    public class DatabaseUpdateException : Exception
    {
        public DatabaseUpdateException()
        {
        }

        public DatabaseUpdateException(string message) : base(message)
        {
        }

        public DatabaseUpdateException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected DatabaseUpdateException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
