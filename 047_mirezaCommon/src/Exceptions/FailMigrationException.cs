using System.Runtime.Serialization;

namespace mireza.Common.Exceptions
{
    /// <summary>
    /// Thrown when a failure must end the whole migration of the item rather than one step of it;
    /// callers catch it by type to stop instead of retrying.
    /// </summary>
    [Serializable]
    public class FailMigrationException : Exception
    {
        public FailMigrationException()
        {
        }

        public FailMigrationException(string message) : base(message)
        {
        }

        public FailMigrationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected FailMigrationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
