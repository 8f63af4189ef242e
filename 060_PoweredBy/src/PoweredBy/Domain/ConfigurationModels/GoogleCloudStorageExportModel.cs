/*
 * Holds the settings for exporting through Google Cloud Storage: bucket, authentication and
 * key-path properties come from GoogleCloudStorageSettingsModel, this class adds the domain name,
 * and AdvancedSettings carries the GoogleCloudStorageExportAdvancedModel named as
 * IConfigurationModel's type argument.
 */
namespace PoweredBy.Domain.ConfigurationModels
{
    using PoweredBy.Domain.ZenroVoApi.Attributes;
    using PoweredBy.Localization.Attributes;

    public class GoogleCloudStorageExportModel : GoogleCloudStorageSettingsModel, IConfigurationModel<GoogleCloudStorageExportAdvancedModel>
    {
        private string domainName;
        private GoogleCloudStorageExportAdvancedModel advancedSettings;

        public GoogleCloudStorageExportModel()
        {
        }

        /// <summary>
        /// Uses the same domain pattern as the import models, but lacks the Readonly attribute that
        /// GoogleCloudStorageImportModel and GoogleAppsImportModel put on their DomainName.
        /// </summary>
        [LocalizedRequired]
        [Localization("Configuration.Settings_Google_Cloud_Storage_Domain_Name", "Configuration.Settings_Google_Cloud_Storage_Domain_Name_Description")]
        [LocalizedRegularExpression("^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\\:\\/\\/)?(?:[w|W]{0,3}\\.)?([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9])?\\.)+([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9]){1,}?)$")]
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

        public GoogleCloudStorageExportAdvancedModel AdvancedSettings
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
