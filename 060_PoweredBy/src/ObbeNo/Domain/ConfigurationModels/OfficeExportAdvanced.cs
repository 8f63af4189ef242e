/*
 * Extends BaseOfficeExchangeAdvancedExport with the Exchange request version, the autodiscovery
 * URL, two SharePoint user list inclusion flags and the Microsoft Graph page size. Each is stored
 * under a key ending in Export.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class OfficeExportAdvanced : BaseOfficeExchangeAdvancedExport
    {
        [ConfigurationMap("ExchangeWsRequestVersionExport")]
        public ExchangeVersion SelectedExchangeVersion { get; set; }

        [ConfigurationMap("ExchangeWsAutoDiscoveryUrlExport")]
        public string AutoDiscoveryUrl { get; set; }

        [ConfigurationMap("SharePointIncludeTeamSitesUserListExport")]
        public bool SharePointIncludeTeamSitesUserList { get; set; }

        [ConfigurationMap("SharePointIncludeOneDriveTeamSitesUserListExport")]
        public bool SharePointIncludeOneDriveTeamSitesUserList { get; set; }

        /// <summary>
        /// Starts at 0 when no value is assigned, and no minimum is enforced here.
        /// </summary>
        [ConfigurationMap("MicrosoftGraphPageSizeExport")]
        public int MicrosoftGraphPageSize { get; set; }

        /// <summary>
        /// Carries no ConfigurationMap attribute, unlike every other property in this class.
        /// </summary>
        public ExportChatMessage ExportChannelMessageType { get; set; }
    }
}
