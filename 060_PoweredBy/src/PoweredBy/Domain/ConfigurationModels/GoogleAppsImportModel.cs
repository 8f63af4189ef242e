/*
 * Holds the settings for importing from a Google domain: admin, test-user, service-account,
 * key-path and authentication-method properties come from GoogleSettingsModel, this class adds the
 * domain name, and AdvancedSettings carries the GoogleAppsImportAdvancedModel named as
 * IConfigurationModel's type argument.
 */
namespace PoweredBy.Domain.ConfigurationModels
{
    using PoweredBy.Domain.Attributes;
    using PoweredBy.Domain.ZenroVoApi.Attributes;
    using PoweredBy.Localization.Attributes;

    public class GoogleAppsImportModel : GoogleSettingsModel, IConfigurationModel<GoogleAppsImportAdvancedModel>
    {
        private string domainName;
        private GoogleAppsImportAdvancedModel advancedSettings;

        public GoogleAppsImportModel()
        {
        }

        /// <summary>
        /// The pattern allows an optional http or https scheme, an optional "://", an optional
        /// prefix of up to three w characters and a dot, then one or more dot-ended labels and a
        /// last label of at least two characters: "example.com" matches, "localhost" fails for lack
        /// of a dot, and "example.c" fails on its one-letter ending.
        /// </summary>
        [LocalizedRequired]
        [Localization("Configuration.Import_GoogleApps_DomainName_Name", "Configuration.Import_GoogleApps_DomainName_Description")]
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

        public GoogleAppsImportAdvancedModel AdvancedSettings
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
