/*
 * Holds the settings for a Google Takeout export: it reuses the Cloud Storage bucket and
 * credential properties from GoogleCloudStorageSettingsModel, adds a domain name and a Takeout
 * prefix, and carries a GoogleTakeoutExportAdvancedSettingsModel through AdvancedSettings.
 */
namespace PoweredBy.Domain.ConfigurationModels
{
    using PoweredBy.Domain.ZenroVoApi.Attributes;
    using PoweredBy.Localization.Attributes;

    public class GoogleTakeoutExportModel : GoogleCloudStorageSettingsModel, IConfigurationModel<GoogleTakeoutExportAdvancedSettingsModel>
    {
        private string domainName;
        private string takeoutPrefix;
        private GoogleTakeoutExportAdvancedSettingsModel advancedSettings;

        public GoogleTakeoutExportModel()
        {
        }

        /// <summary>
        /// Unlike the other domain-name properties, this one has no pattern attribute and sits in
        /// its own DomainName section rather than AccountDetails.
        /// </summary>
        [LocalizedRequired]
        [Localization("Configuration.Export_GoogleTakeout_DomainName_Name", "Configuration.Export_GoogleTakeout_DomainName_Desc")]
        [SettingsSection("DomainName")]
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

        /// <summary>
        /// Marked required but has no pattern, so any non-empty text is accepted as the prefix.
        /// </summary>
        [LocalizedRequired]
        [Localization("Configuration.Export_GoogleTakeout_TakeoutPrefix_Name", "Configuration.Export_GoogleTakeout_TakeoutPrefix_Desc")]
        [SettingsSection("TakeoutPrefix")]
        public string TakeoutPrefix
        {
            get
            {
                return this.takeoutPrefix;
            }

            set
            {
                this.takeoutPrefix = value;
            }
        }

        /// <summary>
        /// The constructor does not create an instance, so this is null until a caller assigns one.
        /// </summary>
        public GoogleTakeoutExportAdvancedSettingsModel AdvancedSettings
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
