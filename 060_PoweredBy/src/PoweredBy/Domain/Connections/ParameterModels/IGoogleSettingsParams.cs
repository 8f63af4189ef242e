using mireza.Migration.Core;
using PoweredBy.Domain.Connections.ParameterModels;

namespace PoweredBy.Domain.Connections.ParameterModels
{
	/// <summary>
	/// Parameter model used to configure a Google Connection
	/// </summary>
	public interface IGoogleSettingsParams : IPlatformConnectionSettingsParams
	{
		/// <summary>
		/// The domain name of the Google account
		/// </summary>
		string DomainName { get; set; }

		/// <summary>
		/// JSON filepath from Service Account credentials
		/// </summary>
		/// <example>Google-ServiceAccount.json</example>
		string JsonKeyPath { get; set; }

		/// <summary>
		/// .p12 filepath from Service Account credentials
		/// </summary>
		/// <example>XXXXXXXX-privatekey.p12</example>
		string PrivateKeyPath { get; set; }

		/// <summary>
		/// Email address of Service Account 
		/// </summary>
		string ServiceAccountEmail { get; set; }

		/// <summary>
		/// The type of authentication being used to access google
		/// </summary>
		GoogleAuthenticationMethod GoogleAuthenticationMethod { get; set; }
	}
}
