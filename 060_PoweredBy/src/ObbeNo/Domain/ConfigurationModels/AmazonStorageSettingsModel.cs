/*
 * Base fields shared by the Amazon import and export models: an access key and secret key in the
 * AccountDetails section, and a bucket name and region in the AmazonStorageDetails section, all
 * marked LocalizedRequired.
 */
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class AmazonStorageSettingsModel
    {
        /// <summary>
        /// Subclasses put their DomainName in this same AccountDetails section, so it is grouped
        /// with these keys.
        /// </summary>
        [LocalizedRequired]
        [Localization("Configuration.Settings_Amazon_Storage_Access_Key", "Configuration.Settings_Amazon_Storage_Access_Key_Description")]
        [SettingsSection("AccountDetails")]
        public string AccessKey { get; set; }

        [LocalizedRequired]
        [Localization("Configuration.Settings_Amazon_Storage_Secret_Key", "Configuration.Settings_Amazon_Storage_Secret_Key_Description")]
        [SettingsSection("AccountDetails")]
        public string SecretKey { get; set; }

        [LocalizedRequired]
        [Localization("Configuration.Settings_Amazon_Storage_Bucket_Name", "Configuration.Settings_Amazon_Storage_Bucket_Name_Description")]
        [SettingsSection("AmazonStorageDetails")]
        public string BucketName { get; set; }

        [LocalizedRequired]
        [Localization("Configuration.Settings_Amazon_Storage_Bucket_Region", "Configuration.Settings_Amazon_Storage_Bucket_Region_Description")]
        [SettingsSection("AmazonStorageDetails")]
        public string BucketRegion { get; set; }
    }
}
