/*
 * Exception for Azure AD failures that carries a settable Status from the nested enum; neither
 * constructor sets it, so it starts as None and throwers assign it afterwards to classify the
 * failure.
 */
namespace PoweredBy.Domain.AzureActiveDirectory
{
    using System;

    public class AzureAdException : Exception
    {
        private AzureAdApplicationStatus status;

        public AzureAdException(string message)
            : base(message)
        {
        }

        public AzureAdException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public AzureAdApplicationStatus Status { get => this.status; set => this.status = value; }

        public enum AzureAdApplicationStatus
        {
            None,
            InvalidLogin,
            UnknownUserType,
            InsufficientPrivilegesError,
            InvalidTokenError,
            AzureAdApplicationError
        }
    }
}
