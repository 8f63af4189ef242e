/*
 * Declares how the migration obtains SharePoint and Graph access tokens (application or delegated)
 * and authenticated SharePoint client contexts, using either a certificate with app-only access or
 * network credentials.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.OAuth.Microsoft;
using Microsoft.SharePoint.Client;
using System.Collections.Generic;

namespace mireza.Migration.SharePoint.Common.Interfaces
{
    public interface IMicrosoftAuthenticationManager
    {
        MicrosoftAccessTokenData GetSharePointAccessToken(string siteUrl);

        MicrosoftAccessTokenData GetSharePointAccessToken(ObtainSharePointAccessTokenParameters parameters);

        MicrosoftAccessTokenData GetGraphAccessTokenApplication();

        MicrosoftAccessTokenData GetGraphAccessTokenDelegated();

        /// <summary>
        /// environment defaults to Production when it is omitted.
        /// </summary>
        ClientContext GetAzureADAppOnlyAuthenticatedCertificateContext(string siteUrl, AzureEnvironment environment = AzureEnvironment.Production);

        AzureEnvironment AzureEnvironment { get; }

        /// <summary>
        /// Unlike AzureEnvironment, this flag can be set by callers.
        /// </summary>
        bool IsSiteSelected { get; set; }

        ClientContext GetNetworkCredentialAuthenticatedContext(string siteUrl);

        List<string> GetGraphApplicationPermissionsFromToken();
    }
}
