/*
 * Holds the settings for a Box connection: the admin email, the JWT configuration file and the
 * test user, each defaulting to an empty string.
 */
namespace PoweredBy.Domain.Connections.ParameterModels;

public class BoxSettingsParams : IPlatformConnectionSettingsParams
{
    public BoxSettingsParams() { }

    public string AdminEmail { get; set; } = string.Empty;
    public string JwtConfigurationFile { get; set; } = string.Empty;
    public string TestUsername { get; set; } = string.Empty;
}
