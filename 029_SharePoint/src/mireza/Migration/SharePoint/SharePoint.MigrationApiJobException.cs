/*
 * Defines a serializable exception for migration API job failures. Its message constructors format
 * text through the export message builder, and deserialization restores the stored message without
 * formatting it again.
 */
using mireza.Common.Exceptions;
using System;
using System.Runtime.Serialization;

namespace mireza.Migration.SharePoint
{
    [Serializable]
    public class MigrationApiJobException : Exception
    {
        public MigrationApiJobException()
        {
        }

        public MigrationApiJobException(string message)
            : base(ExceptionMessageBuilder.BuildExportException(message))
        {
        }

        public MigrationApiJobException(string message, Exception innerException)
            : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
        {
        }

        protected MigrationApiJobException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
