/*
 * Export settings that add a required DomainName and an AdvancedSettings object to the inherited
 * Amazon access and bucket fields; the interface's type argument is the same type as
 * AdvancedSettings.
 */
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class AmazonStorageExportModel : AmazonStorageSettingsModel, IConfigurationModel<AmazonStorageExportAdvancedModel>
    {
        [LocalizedRequired]
        [Localization("Configuration.Settings_Amazon_Storage_Domain_Name", "Configuration.Settings_Amazon_Storage_Domain_Name_Description")]
        [SettingsSection("AccountDetails")]
        public string DomainName { get; set; }

        public AmazonStorageExportAdvancedModel AdvancedSettings { get; set; }
    }
}
