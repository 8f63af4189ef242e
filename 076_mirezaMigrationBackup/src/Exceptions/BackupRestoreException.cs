/*
 * Exception type for backup-restore failures, with the usual constructors, including the
 * serialization constructor that goes with the Serializable attribute.
 */
using System;
using System.Runtime.Serialization;

namespace mireza.Migration.Backup.Exceptions
{
    [Serializable]
    public class BackupRestoreException : Exception
    {
        public BackupRestoreException() { }
        public BackupRestoreException(string message) : base(message) { }
        public BackupRestoreException(string message, Exception innerException) : base(message, innerException) { }
        protected BackupRestoreException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
