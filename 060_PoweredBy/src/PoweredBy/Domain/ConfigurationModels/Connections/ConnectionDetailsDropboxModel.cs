using System;
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Connections
{
    /// <summary>
    /// Dropbox connection: the team admin, the OAuth authorisation code and the test user.
    /// </summary>
    [Serializable]
    public class ConnectionDetailsDropboxModel : ConnectionsDetailsBase
    {
        [Localization("Configuration.Export_Dropbox_AdminEmail_Name", "Configuration.Export_Dropbox_AdminEmail_Description")]
        [LocalizedRequired]
        [ConnectionConfigMap("DropboxAdminEmailExport", PlatformConnectionType.Source)]
        public string AdminEmail { get; set; }

        [IsHashed(true)]
        [ConnectionConfigMap("DropboxAuthorisationCodeExport", PlatformConnectionType.Source)]
        public string AuthorisationCode { get; set; }

        [Localization("Configuration.Export_Dropbox_TestUserName_Name", "Configuration.Export_Dropbox_TestUserName_Description")]
        [LocalizedRequired]
        [ConnectionConfigMap("DropboxTestUserNameExport", PlatformConnectionType.Source)]
        public string TestUserName { get; set; }
    }
}
