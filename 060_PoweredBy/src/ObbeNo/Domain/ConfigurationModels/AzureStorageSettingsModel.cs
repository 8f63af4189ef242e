/*
 * Holds the account name, account key and container name that the import model inherits. Each is
 * marked required and placed in a settings section.
 */
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class AzureStorageSettingsModel
    {
        [LocalizedRequired]
        [Localization("Configuration.Settings_Azure_Storage_Account_Name", "Configuration.Settings_Azure_Storage_Account_Name_Description")]
        [LocalizedRegularExpression(@"^[a-zA-Z0-9]{3,24}$")]
        [SettingsSection("AccountDetails")]
        public string AccountName { get; set; }

        [LocalizedRequired]
        [Localization("Configuration.Settings_Azure_Storage_Account_Key", "Configuration.Settings_Azure_Storage_Account_Key_Description")]
        [SettingsSection("AccountDetails")]
        public string AccountKey { get; set; }

        [LocalizedRequired]
        [Localization("Configuration.Settings_Azure_Storage_Container_Name", "Configuration.Settings_Azure_Storage_Container_Name_Description")]
        [LocalizedRegularExpression(@"^[a-z0-9](?!.*--)[a-z0-9-]{1,61}[a-z0-9]$")]
        [SettingsSection("AzureStorageDetails")]
        public string ContainerName { get; set; }
    }
}
