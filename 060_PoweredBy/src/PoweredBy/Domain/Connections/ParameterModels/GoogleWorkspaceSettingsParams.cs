/*
 * Holds the settings for a Google Workspace connection, and GoogleWorkspaceConnectionService uses
 * AdminUserName for both the admin and test user names. The key paths are nullable, and the other
 * strings default to empty.
 */
using mireza.Migration.Core;

namespace PoweredBy.Domain.Connections.ParameterModels;

public class GoogleWorkspaceSettingsParams : IGoogleSettingsParams, IPlatformConnectionSettingsParams
{
    public GoogleWorkspaceSettingsParams() { }

    public string AdminUserName { get; set; } = string.Empty;
    public string DomainName { get; set; } = string.Empty;
    public GoogleAuthenticationMethod GoogleAuthenticationMethod { get; set; }
    public string? JsonKeyPath { get; set; }
    public string? PrivateKeyPath { get; set; }
    public string ServiceAccountEmail { get; set; } = string.Empty;
    public bool GoogleMailLimitedScopes { get; set; }
}
