/*
 * Declares the Microsoft 365 settings a platform connection carries beyond the base ones:
 * accounts, client ids and secret, certificate, endpoints, cloud and plan.
 */
using mireza.Migration.Core;

namespace PoweredBy.Domain.Connections.ParameterModels
{
	public interface IMicrosoft365SettingsParams : IPlatformConnectionSettingsParams
	{
		/// <summary>
		/// Init-only, so it can be set only when the object is created, unlike every other member
		/// here.
		/// </summary>
		string AdminUsername { get; init; }
		string ApplicationPermissionsClientId { get; set; }
		string AutodiscoveryServiceUrl { get; set; }
		AzureEnvironment CloudDeployment { get; set; }
		string DirectExchangeEwsUrl { get; set; }
		string DomainName { get; set; }
		string PfxCertificatePassword { get; set; }
		string PfxCertificatePath { get; set; }
		O365Plan Plan { get; set; }
		string TestUsername { get; set; }
		string DelegatedPermissionsClientId { get; set; }
		string DelegatedPermissionsClientSecret { get; set; }
		string DelegatedAuthDataIdentificator { get; set; }
	}
}
