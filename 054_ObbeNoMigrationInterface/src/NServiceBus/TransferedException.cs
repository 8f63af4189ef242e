/*
 * Plain exception type with no data of its own. The Serializable attribute and the
 * SerializationInfo constructor let runtime serialization save it and rebuild it with its message
 * and inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    [Serializable]
    public class TransferedException : Exception
    {
        public TransferedException()
        {
        }

        public TransferedException(string message) : base(message)
        {
        }

        public TransferedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public TransferedException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
