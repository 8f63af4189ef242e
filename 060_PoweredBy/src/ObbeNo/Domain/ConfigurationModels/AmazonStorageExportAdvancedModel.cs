/*
 * Advanced export options for the Amazon storage settings: a page size carrying a 1 to 1000 range
 * attribute, and a key in the DecryptionOptions section, each with a localization key pair.
 */
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class AmazonStorageExportAdvancedModel
    {
        [LocalizedRange(1, 1000)]
        [Localization("Configuration.Export_Amazon_Options_Page_Size",
            "Configuration.Export_Amazon_Options_Page_Size_Description")]
        [SettingsSection("Options")]
        public int PageSize { get; set; }

        [Localization("Configuration.Export_Amazon_Storage_Encryption_Key", "Configuration.Export_Amazon_Storage_Encryption_Key_Description")]
        [SettingsSection("DecryptionOptions")]
        public string Key { get; set; }
    }
}
