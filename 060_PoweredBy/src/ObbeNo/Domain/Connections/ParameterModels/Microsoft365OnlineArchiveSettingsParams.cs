/*
 * Holds the settings for a Microsoft 365 online archive connection. It has the members of
 * Microsoft365SettingsParams except the hybrid flag, the SharePoint and site URLs and the test
 * group email.
 */
using mireza.Common;
using mireza.Migration.Core;

namespace PoweredBy.Domain.Connections.ParameterModels;

public class Microsoft365OnlineArchiveSettingsParams : IMicrosoft365SettingsParams
{
    /// <summary>
    /// Init-only, so it can be set only in an object initializer; it starts empty rather than null.
    /// </summary>
    public string AdminUsername { get; init; } = string.Empty;
    /// <summary>
    /// Strings with no initializer, like this one and the certificate and delegated fields, stay
    /// null until assigned.
    /// </summary>
    public string ApplicationPermissionsClientId { get; set; }
    public string AutodiscoveryServiceUrl { get; set; }
    public AzureEnvironment CloudDeployment { get; set; }
    public string DirectExchangeEwsUrl { get; set; }
    public string DomainName { get; set; } = string.Empty;
    public string PfxCertificatePassword { get; set; }
    public string PfxCertificatePath { get; set; }
    public O365Plan Plan { get; set; }
    public string TestUsername { get; set; } = string.Empty;
    public string DelegatedPermissionsClientId { get; set; }
    public string DelegatedPermissionsClientSecret { get; set; }
    public string DelegatedAuthDataIdentificator { get; set; }
}
