/*
 * Export settings for Azure storage that add a required, pattern-checked DomainName, a required
 * AzureEnvironment value, and the advanced export options to the inherited base fields.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class AzureStorageExportModel : AzureStorageSettingsModel, IConfigurationModel<AzureStorageExportAdvancedModel>
    {
        /// <summary>
        /// After an optional scheme and www prefix, the host needs at least one dot-terminated
        /// label and a final label of two or more characters, so a single bare name fails; labels
        /// may contain inner hyphens but cannot start or end with one.
        /// </summary>
        [LocalizedRequired]
        [Localization("Configuration.Settings_Azure_Storage_Domain_Name", "Configuration.Settings_Azure_Storage_Domain_Name_Description")]
        [LocalizedRegularExpression(@"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\:\/\/)?(?:[w|W]{0,3}\.)?([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9])?\.)+([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9]){1,}?)$")]
        [SettingsSection("AccountDetails")]
        public string DomainName { get; set; }

        [LocalizedRequired]
        [Localization("Configuration.AzureStorage_AzureEnvironment_Name", "Configuration.AzureStorage_AzureEnvironment_Desc")]
        [SettingsSection("AccountDetails")]
        public AzureEnvironment AzureStorageEnvironmentExport { get; set; }

        public AzureStorageExportAdvancedModel AdvancedSettings { get; set; }
    }
}
