/*
 * Defines an exception that carries an MfaStatus category alongside its message; no constructor
 * sets the status, so throwers assign Status after construction.
 */
using System;
using System.Runtime.Serialization;

namespace PoweredBy.Web.Common
{
    [Serializable]
    public class MfaException : Exception
    {
        public enum MfaStatus
        {
            /// <summary>
            /// None is the enum's zero value, so a new exception reports it until Status is
            /// assigned.
            /// </summary>
            None,
            MFAError,
            InvalidLogin,
            UnknownUserType,
            InsufficientPrivilegesError,
            InvalidTokenError,
            AzureAdApplicationError
        }
        
        private MfaStatus _status;

        public MfaException(string message) : base(message)
        {
        }

        public MfaException()
        {
        }

        public MfaException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected MfaException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public MfaStatus Status
        {
            get => _status;
            set => _status = value;
        }
    }
}
