/*
 * Holds the basic Dropbox export settings: test user name, authorisation code and admin email.
 * Each is mapped to a configuration key.
 */
using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Domain;

public class DropBoxExportSettings
{
    [ConfigurationMap("DropboxTestUserNameExport")]
    public string TestUserName { get; set; }

    [ConfigurationMap("DropboxAuthorisationCodeExport")]
    public string AuthorisationCode { get; set; }

    [ConfigurationMap("DropboxAdminEmailExport")]
    public string AdminEmail { get; set; }
}
