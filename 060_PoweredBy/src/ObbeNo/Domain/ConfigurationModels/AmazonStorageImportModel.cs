/*
 * Import counterpart of the Amazon export model: it has the same inherited fields and DomainName
 * localization keys, but DomainName is also marked Readonly and AdvancedSettings holds the import
 * options type.
 */
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{

    public class AmazonStorageImportModel : AmazonStorageSettingsModel, IConfigurationModel<AmazonStorageImportAdvancedModel>
    {
        [LocalizedRequired]
        [Localization("Configuration.Settings_Amazon_Storage_Domain_Name", "Configuration.Settings_Amazon_Storage_Domain_Name_Description")]
        [Readonly]
        [SettingsSection("AccountDetails")]
        public string DomainName { get; set; }

        public AmazonStorageImportAdvancedModel AdvancedSettings { get; set; }
    }
}
