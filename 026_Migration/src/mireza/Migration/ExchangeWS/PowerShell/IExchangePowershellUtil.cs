using mireza.Migration.Core;
using mireza.Migration.Core.PowerShell;
using mireza.Common;

namespace mireza.Migration.ExchangeWS.PowerShell
{
    /// <summary>
    /// Exchange Powershell utility methods, will require PowerShell to be installed
    /// </summary>
    public interface IExchangePowershellUtil
    {
        /// <summary>
        /// Creates an AzureAD application with sufficient permissions that is used to authenticate and authorize against Organization Configuration API's
        /// </summary>
        /// <param name="configuration">Configuration to use when querying values from the domain</param>
        /// <param name="isExport">Whether or not we're calling in import or export mode</param>
        /// <param name="graphToken">The Graph Token to use aginst an endpoint</param>
        /// <param name="certificateFolder">Folder to store application certificate in, will store results</param>
        /// <param name="appName">Custom application name, or null to use default naming</param>
        /// <returns>Secret, otherwise null or throw exception</returns>
        AzureAppResult CreateAzureAdApplication(Configuration configuration, bool isExport, string graphToken, string certificateFolder = null, string appName = null);

        /// <summary>
        /// Removes an Azure AD application using the given tenant and client secret. The result is
        /// returned as an AzureAppResult.
        /// </summary>
        AzureAppResult RemoveAzureAdApplication(Configuration configuration, string appId, string appIdDelete, string tenantId, string clientSecret);

        /// <summary>
        /// Builds the parameters for the application-creation script. The script is not run here.
        /// </summary>
        CreateAzureApplicationScriptParams GenerateCreateAzureApplicationScriptParams(bool isExport, Configuration configuration,
            string certificateFolder = null, string appName = null);
        /// <summary>
        /// Builds the script parameters for the delegated variant, which takes redirect URIs.
        /// </summary>
        CreateAzureApplicationDelegatedScriptParams GenerateCreateAzureApplicationDelegatedScriptParams(bool isExport, Configuration configuration,
            string redirectUris, string appName = null);

        /// <summary>
        /// Creates the delegated application using a Graph token and the given redirect URIs.
        /// </summary>
        AzureAppResultDelegated CreateAzureAdApplicationDelegated(string graphToken, bool isExport, Configuration configuration,
            string redirectUris, string appName = null);
    }
}
