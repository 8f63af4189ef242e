/*
 * Exception for failures of the Azure AD application, carrying an AzureAdApplicationStatus that
 * says which kind of failure it was.
 */
using System;
using System.Runtime.Serialization;

namespace PoweredBy.Web.Common
{
	[Serializable]
	public class AzureAdApplicationException : Exception
	{
		public enum AzureAdApplicationStatus
		{
			None = 0,
			InvalidLogin = 1,
			UnknownUserType = 2,
			InsufficientPrivilegesError = 3,
			InvalidTokenError = 4,
			AzureAdApplicationError = 5,
		};

		private AzureAdApplicationStatus _azureAdApplicationStatus;

		public AzureAdApplicationException(string message) : base(message)
		{
		}

		public AzureAdApplicationException()
		{
		}

		public AzureAdApplicationException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected AzureAdApplicationException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// None of the constructors set this, so it stays None (0) until it is assigned through the
		/// property.
		/// </summary>
		public AzureAdApplicationStatus Status { get => _azureAdApplicationStatus; set => _azureAdApplicationStatus = value; }
	}
}
