/*
 * Top-level Google import settings: it adds a domain name, marked required and read-only, to the
 * inherited Google settings and keeps the advanced options in AdvancedSettings.
 */
using PoweredBy.Domain.Attributes;
using PoweredBy.Localization.Attributes;


namespace PoweredBy.Web.Models.Configuration
{
    public class GoogleAppsImportModel : PoweredBy.Domain.ConfigurationModels.GoogleSettingsModel, IConfigurationModel<GoogleAppsImportAdvancedModel>
    {
        [Readonly]
        [LocalizedRequired]
        [Localization(name: "Configuration.Import_GoogleApps_DomainName_Name", description: "Configuration.Import_GoogleApps_DomainName_Description")]
        public string DomainName { get; set; }

        public GoogleAppsImportAdvancedModel AdvancedSettings { get; set; }
    }
}
