/*
 * Holds the Google Vault import settings on top of the inherited Google settings. It adds a domain
 * name and a separate advanced-settings object, which it exposes through
 * IConfigurationModel<GoogleVaultImportAdvancedModel>. Both properties only store and return their
 * backing fields, so AdvancedSettings stays null until a caller assigns it.
 */
using PoweredBy.Domain;
using PoweredBy.Domain.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Web.Models.Configuration
{
    public class GoogleVaultImportModel : PoweredBy.Domain.ConfigurationModels.GoogleSettingsModel, IConfigurationModel<GoogleVaultImportAdvancedModel>
    {
        private string domainName;
        private GoogleVaultImportAdvancedModel advanceSetting;

        /// <summary>
        /// The export model's DomainName uses the same two localization keys, but only this import
        /// version also carries the Readonly attribute.
        /// </summary>
        [LocalizedRequired]
        [Localization.Attributes.Localization("Configuration.Import_GoogleApps_DomainName_Name", "Configuration.Import_GoogleApps_DomainName_Description")]
        [Readonly]
        public string DomainName
        {
            set
            {
                this.domainName = value;
            }
            get
            {
                return this.domainName;
            }
        }

        public  GoogleVaultImportAdvancedModel AdvancedSettings
        {
            get
            {
                return this.advanceSetting;
            }
            set
            {
                this.advanceSetting = value;
            }
        }
    }
}
