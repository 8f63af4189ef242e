/*
 * Exception type for SharePoint migration failures, with constructors for plain, formatted and
 * wrapped messages, and one that also records an error code.
 */
using System;
using System.Runtime.Serialization;
using mireza.Migration.SharePoint.Common.Properties;

namespace mireza.Migration.SharePoint.Common
{
    [Serializable]
    public class SharePointMigrationException : Exception
    {
        public SharePointMigrationException()
        {
        }

        public SharePointMigrationException(string message) : base(message)
        {
        }

        public SharePointMigrationException(string format, params object[] args) : base(string.Format(format, args))
        {
        }

        public SharePointMigrationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// The message is built as code, then the `DashAndSpace` resource text, then the message.
        /// Only this constructor sets `ErrorCode`.
        /// </summary>
        public SharePointMigrationException(string code, string message) : base(code + Strings.DashAndSpace + message)
        {
            SetErrorCode(code);
        }

        public SharePointMigrationException(string format, Exception innerException, params object[] args) : base(string.Format(format, args), innerException)
        {
        }

        /// <summary>
        /// No `GetObjectData` override stores `ErrorCode`, so an instance restored through this
        /// constructor has a null `ErrorCode`.
        /// </summary>
        protected SharePointMigrationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public string ErrorCode { get; private set; }

        private void SetErrorCode(string errorCode)
        {
            ErrorCode = errorCode;
        }
    }
}
