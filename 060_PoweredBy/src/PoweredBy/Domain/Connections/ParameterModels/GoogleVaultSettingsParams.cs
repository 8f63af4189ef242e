/*
 * Holds the settings for a Google Vault connection: the admin email, the domain, the
 * authentication method, nullable key paths, the service account and the limited-mail-scopes flag.
 */
using mireza.Migration.Core;

namespace PoweredBy.Domain.Connections.ParameterModels;

public class GoogleVaultSettingsParams : IGoogleSettingsParams, IPlatformConnectionSettingsParams
{
    public GoogleVaultSettingsParams() { }

    public string AdminEmail { get; set; } = string.Empty;
    public string DomainName { get; set; } = string.Empty;
    public GoogleAuthenticationMethod GoogleAuthenticationMethod { get; set; }
    public string? JsonKeyPath { get; set; }
    public string? PrivateKeyPath { get; set; }
    public string ServiceAccountEmail { get; set; } = string.Empty;
    public bool GoogleMailLimitedScopes { get; set; }
}
