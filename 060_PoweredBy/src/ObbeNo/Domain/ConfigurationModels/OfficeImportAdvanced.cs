/*
 * Serves as the import-side counterpart of OfficeExportAdvanced. It extends
 * BaseOfficeExchangeAdvancedImport with the Exchange request version and autodiscovery URL under
 * keys without the Export suffix. It also adds the SharePoint team site sub-path and a flag for
 * creating an Office 365 group.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class OfficeImportAdvanced : BaseOfficeExchangeAdvancedImport
    {
        [ConfigurationMap("ExchangeWsRequestVersion")]
        public ExchangeVersion SelectedExchangeVersion { get; set; }

        [ConfigurationMap("ExchangeWsAutoDiscoveryUrl")]
        public string AutoDiscoveryUrl { get; set; }

        [ConfigurationMap("SharePointTeamSiteSubPath")]
        public SharePointTeamSiteSubPath SharePointTeamSiteSubPath { get; set; }

        [ConfigurationMap("CreateOffice365Group")]
        public bool CreateOffice365Group { get; set; }
    }
}
