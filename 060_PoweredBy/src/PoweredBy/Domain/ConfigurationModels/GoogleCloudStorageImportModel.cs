/*
 * Holds the settings for importing into Google Cloud Storage: it inherits bucket, authentication
 * and key-path properties from GoogleCloudStorageSettingsModel, adds a domain name, and carries a
 * GoogleCloudStorageImportAdvancedModel through AdvancedSettings.
 */
namespace PoweredBy.Domain.ConfigurationModels
{
    using PoweredBy.Domain.Attributes;
    using PoweredBy.Domain.ZenroVoApi.Attributes;
    using PoweredBy.Localization.Attributes;

    public class GoogleCloudStorageImportModel : GoogleCloudStorageSettingsModel, IConfigurationModel<GoogleCloudStorageImportAdvancedModel>
    {
        private string domainName;
        private GoogleCloudStorageImportAdvancedModel advancedSettings;

        public GoogleCloudStorageImportModel()
        {
        }

        /// <summary>
        /// Shares the localization keys and domain pattern of
        /// GoogleCloudStorageExportModel.DomainName but adds Readonly; the pattern needs at least
        /// one dot, so a bare host name such as "localhost" fails.
        /// </summary>
        [LocalizedRequired]
        [Localization("Configuration.Settings_Google_Cloud_Storage_Domain_Name", "Configuration.Settings_Google_Cloud_Storage_Domain_Name_Description")]
        [LocalizedRegularExpression("^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\\:\\/\\/)?(?:[w|W]{0,3}\\.)?([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9])?\\.)+([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9]){1,}?)$")]
        [Readonly]
        [SettingsSection("AccountDetails")]
        public string DomainName
        {
            get
            {
                return this.domainName;
            }

            set
            {
                this.domainName = value;
            }
        }

        public GoogleCloudStorageImportAdvancedModel AdvancedSettings
        {
            get
            {
                return this.advancedSettings;
            }

            set
            {
                this.advancedSettings = value;
            }
        }
    }
}
