using mireza.Migration.Core;
using PoweredBy.Common.Enums;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Domain.Common;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    /// <summary>
    /// Represents the settings needed for the GroupWise migration.
    /// </summary>
    public class GroupWiseSettingsModel : IConfigurationModel<GroupWiseSettingsAdvancedModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GroupWiseSettingsModel"/> class.
        /// </summary>
        public GroupWiseSettingsModel()
        {
        }

        /// <summary>
        /// Gets or sets the type of GroupWise server.
        /// </summary>
        [LocalizationAttribute("Configuration.GroupWiseSettings_ServerAddress_Name",
            "Configuration.GroupWiseSettings_GroupWiseVersion_Description")]
        [SettingsSection("ServerDetails")]
        public GroupWiseVersion GroupWiseVersion { get; set; }

        /// <summary>
        /// Gets or sets the GroupWise server URL.
        /// </summary>
        [LocalizedRequired]
        [LocalizationAttribute("Configuration.GroupWiseSettings_ServerAddress_Name",
            "Configuration.GroupWiseSettings_ServerAddress_Description")]
        [LocalizedRegularExpression(@"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\:\/\/)?((([a-zA-Z0-9]([a-zA-Z0-9-]*[a-zA-Z0-9])?)\.)+)[a-zA-Z]{2,}$|^\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}$")]
        [SettingsSection("ServerDetails")]
        public string ServerAddress { get; set; }

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        [LocalizedRequired]
        [LocalizationAttribute("Configuration.GroupWiseSettings_UserName_Name",
            "Configuration.GroupWiseSettings_UserName_Description")]
        [SettingsSection("ServerDetails")]
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        [LocalizedRequired]
        [LocalizationAttribute("Configuration.GroupWiseSettings_Password_Name",
            "Configuration.GroupWiseSettings_Password_Description")]
        [SettingsSection("ServerDetails")]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the name of the trusted application.
        /// </summary>
        [LocalizedRequired]
        [LocalizationAttribute("Configuration.GroupWiseSettings_TrustedAppName_Name",
            "Configuration.GroupWiseSettings_TrustedAppName_Description")]
        [SettingsSection("TrustedApplication")]
        public string TrustedAppName { get; set; }

        /// <summary>
        /// Gets or sets the trusted application key.
        /// </summary>
        [LocalizedRequired]
        [LocalizationAttribute("Configuration.GroupWiseSettings_TrustedAppKey_Name",
            "Configuration.GroupWiseSettings_TrustedAppKey_Description")]
        [LocalizedRegularExpression(@"^[a-zA-Z0-9=]*$")]
        [SettingsSection("TrustedApplication")]
        public string TrustedAppKey { get; set; }

        /// <summary>
        /// Gets or sets the the admin domains path.
        /// </summary>
        [LocalizationAttribute("Configuration.GroupWiseSettings_AdminDomainPath_Name",
            "Configuration.GroupWiseSettings_AdminDomainPath_Description")]
        [SettingsSection("LegacySettings")]
        public string AdminDomainPath { get; set; }

        /// <summary>
        /// Gets or sets the domain name to replace when migrating e-mail headers for email that was sent via the internet.
        /// </summary>
        [LocalizationAttribute("Configuration.GroupWiseSettings_Domain_Name",
            "Configuration.GroupWiseSettings_Domain_Description")]
        [LocalizedRegularExpression(@"^([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9])?\.)+([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9])?)$")]
        [SettingsSection("LegacySettings")]
        public string Domain { get; set; }

        /// <summary>
        /// Gets or sets the account archive processing.
        /// </summary>
        [LocalizedRequired]
        [LocalizationAttribute("Configuration.GroupWiseSettings_AccountArchiveProcessing_Name",
            "Configuration.GroupWiseSettings_AccountArchiveProcessing_Description")]
        [SettingsSection("AccountArchiveSettings")]
        public ArchiveMigration AccountArchiveProcessing { get; set; }

        /// <summary>
        /// Gets or sets the advanced settings
        /// </summary>
        public GroupWiseSettingsAdvancedModel AdvancedSettings { get; set; }
    }
}
