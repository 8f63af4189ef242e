using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Domain.AzureActiveDirectory.Models;

namespace PoweredBy.Domain.AzureActiveDirectory
{
	/// <summary>
	/// Contains business logic and methods for Azure AD application management in Microsoft Graph API
	/// </summary>
	public interface IAzureAdService
	{
		/// <summary>
		/// Creates an Azure AD application with administrator consent using service principal and returns app credentials
		/// </summary>
		/// <param name="platformConnectionId">Id of related Office 365 connection</param>
		/// <param name="azureEnvironment">Azure environment</param>
		/// <param name="graphToken">Microsoft Graph API token for the specified tenant with required permissions</param>
		/// <param name="domain">Primary domain of the specific tenant</param>
		/// <returns>
		/// Json string which contains Microsoft Graph API client id for the created Azure AD application and secret
		/// </returns>
		string CreateAzureAdApplication(int platformConnectionId, AzureEnvironment azureEnvironment, string graphToken, string domain);

		/// <summary>
		/// Generates user code and device token that are used to obtain access_token
		/// </summary>
		/// <param name="azureEnvironment">Azure environment</param>
		/// <returns>User code and device token</returns>
		DeviceFlowResponse GenerateUserCodeAndDeviceToken(AzureEnvironment azureEnvironment);

		/// <summary>
		/// Creates an Azure AD application with the given redirect uris and and returns app credentials
		/// </summary>
		/// <param name="platformConnectionId">Id of related Office 365 connection</param>
		/// <param name="azureEnvironment">Azure environment</param>
		/// <param name="redirectUris">Comma separated list of redirect uris in the format that Azure requires</param>
		/// <returns>
		/// Json string which contains Microsoft Graph API client id for the created Azure AD application and secret
		/// </returns>
		string CreateAzureAdDelegatedApplication(int platformConnectionId, AzureEnvironment azureEnvironment, string redirectUris);

		/// <summary>
		/// Generates a Microsoft Graph Access Token using a Device Code Flow.
		/// The Device Code can be retrieved using the `GenerateUserCodeAndDeviceToken` method.
		/// </summary>
		/// <param name="connectionId">Id of related Office 365 connection</param>
		/// <param name="azureEnvironment">Azure environment</param>
		/// <param name="deviceCode">Device code</param>
		/// <param name="isImport">Flag that indicates that connection is used as Import</param>
		/// <returns>Json string which contains user info and the Microsoft Graph access token </returns>
		string GenerateGraphTokenFromDeviceFlow(int connectionId, AzureEnvironment azureEnvironment, 
			string deviceCode, bool isImport);

		/// <summary>
		/// Generates oauth2 link for the Microsoft Graph API authorization
		/// </summary>
		/// <param name="connectionId">Id of related Office 365 connection</param>
		/// <param name="microsoftGraphClientIdDelegated">Delegated Microsoft Graph client id</param>
		/// <param name="redirectUri">Redirect uri after completing the authorization</param>
		/// <param name="stateModel">Optional state parameter to include in redirect</param>
		/// <returns>An oauth2 link for Microsoft Graph API authorization</returns>
		string GenerateOAuth2Link(int connectionId, string microsoftGraphClientIdDelegated, string redirectUri, object stateModel);

		/// <summary>
		/// Fetches the delegated access tokens from Azure AD using the authorization code
		/// obtained using OAuth2 flow and uploads latest tokens and expiration time to the database 
		/// </summary>
		/// <param name="code">Authorization code obtained using OAuth2 flow</param>
		/// <param name="connectionId">Id of the connection to upload the tokens to</param>
		/// <param name="redirectUri">Redirect uri specified while authenticating using OAuth2</param>
		Task FetchAndUploadAuthCode(string code, int connectionId, string redirectUri);

		/// <summary>
		/// Updates delegated credentials of a connection
		/// </summary>
		/// <param name="connectionId">Id of connection</param>
		/// <param name="clientId">Client id to update</param>
		/// <param name="clientSecret">Client secret to update</param>
		void UpdateDelegatedCredentials(int connectionId, string clientId, string clientSecret);

		/// <summary>
		/// Handles adding new created azure ad application to migration connection.
		/// This method will be used when Powershell will create such Azure AD Application
		/// </summary>
		/// <param name="connectionId">Migration connection id</param>
		/// <param name="isImport">Indicates if connection that should be updated is used as import connection</param>
		/// <param name="powershellResult">Parsed results in AzureAppResult format of Powershell process execution</param>
		void OnAzureAdApplicationCreated(int connectionId, bool isImport, AzureAppResult powershellResult);

		/// <summary>
		/// Handles adding new created azure ad delegated application to migration connection.
		/// This method will be used when Powershell will create such Azure AD Delegated Application
		/// </summary>
		/// <param name="connectionId">Migration connection id</param>
		/// <param name="powershellResult">Parsed results in AzureAppResultDelegated format of Powershell process execution</param>
		void OnAzureAdDelegatedApplicationCreated(int connectionId, mireza.Common.AzureAppResultDelegated powershellResult);
	}
}
