/*
 * Holds the settings for a Dropbox connection. The authorisation code, team admin email and test
 * user name all default to empty strings.
 */
namespace PoweredBy.Domain.Connections.ParameterModels;

public class DropboxSettingsParams : IPlatformConnectionSettingsParams
{
    public DropboxSettingsParams() { }

    public string AuthorisationCode { get; set; } = string.Empty;
    public string TeamAdminEmailAddress { get; set; } = string.Empty;
    public string TestUserName { get; set; } = string.Empty;
}
