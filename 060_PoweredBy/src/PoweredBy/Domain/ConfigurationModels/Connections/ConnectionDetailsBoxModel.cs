using System;
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Connections
{
    /// <summary>
    /// Box connection: the admin account, the JWT app configuration file and the test user.
    /// </summary>
    [Serializable]
    public class ConnectionDetailsBoxModel : ConnectionsDetailsBase
    {
        [Localization("Configuration.Export_Box_AdminEmail_Name", "Configuration.Export_Box_AdminEmail_Description")]
        [LocalizedRequired]
        [ConnectionConfigMap("BoxAdminEmailExport", PlatformConnectionType.Source)]
        public string AdminEmail { get; set; }

        [Localization("Configuration.Export_Box_JWTConfigurationFile_Name", "Configuration.Export_Box_JWTConfigurationFile_Description")]
        public string JWTConfigurationFile { get; set; }

        [Localization("Configuration.Export_Box_TestUserName_Name", "Configuration.Export_Box_TestUserName_Description")]
        [LocalizedRequired]
        [ConnectionConfigMap("BoxTestUserNameExport", PlatformConnectionType.Source)]
        public string TestUserName { get; set; }
    }
}
