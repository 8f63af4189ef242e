/*
 * Holds the settings for a Microsoft 365 connection, covering Exchange endpoints, certificate and
 * delegated credentials, SharePoint admin and site URLs, and test accounts for checking the
 * connection.
 */
using mireza.Common;
using mireza.Migration.Core;

namespace PoweredBy.Domain.Connections.ParameterModels;

public class Microsoft365SettingsParams : IMicrosoft365SettingsParams
{
    /// <summary>
    /// Init-only, so the admin name can be given only in an object initializer, never changed
    /// later.
    /// </summary>
    public string AdminUsername { get; init; } = string.Empty;
    public string ApplicationPermissionsClientId { get; set; }
    public string AutodiscoveryServiceUrl { get; set; }
    public AzureEnvironment CloudDeployment { get; set; }
    public string DirectExchangeEwsUrl { get; set; }
    public string DomainName { get; set; } = string.Empty;
    public bool HybridEnvironment { get; set; }
    /// <summary>
    /// Unlike SharePointAdminUrl and TeamSitesUrl, this has no initializer and is null when not
    /// set.
    /// </summary>
    public string MySitesUrl { get; set; }
    public string PfxCertificatePassword { get; set; }
    public string PfxCertificatePath { get; set; }
    public O365Plan Plan { get; set; }
    public string SharePointAdminUrl { get; set; } = string.Empty;
    public string TeamSitesUrl { get; set; } = string.Empty;
    /// <summary>
    /// Starts empty, like TestUsername, so an unset test account reads as an empty string.
    /// </summary>
    public string TestMicrosoft365GroupEmail { get; set; } = string.Empty;
    public string TestUsername { get; set; } = string.Empty;
    public string DelegatedPermissionsClientId { get; set; }
    public string DelegatedPermissionsClientSecret { get; set; }
    public string DelegatedAuthDataIdentificator { get; set; }
}
