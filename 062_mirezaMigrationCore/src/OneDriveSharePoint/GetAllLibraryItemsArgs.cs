/*
 * Carries the settings and callbacks for reading all items of one list on a site. The constructor
 * checks the two identifiers and fixes the site URL and export batch size, which have no setters.
 * Callers set every other property afterwards.
 */
namespace mireza.Migration.Core.OneDriveSharePoint
{
    using System.Collections.Generic;

    using mireza.Migration.Core.EnvironmentScan.SharePoint;

    public class GetAllLibraryItemsArgs
    {
        public GetAllLibraryItemsArgs(Configuration configuration, string listUniqueId, string siteUrl)
        {
            // siteUrl is checked before listUniqueId, so when both are empty the error names
            // siteUrl. A null configuration is reached only after both checks pass.
            mireza.Common.ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
            mireza.Common.ThrowIf.Argument.IsEmpty(listUniqueId, nameof(listUniqueId));

            this.ListUniqueId = listUniqueId;
            this.SiteUrl = siteUrl;
            // When IsSharePointOnPremise(true) returns true, the on-premise batch size is used,
            // otherwise the general one. The value is read once here, so later configuration
            // changes do not affect it.
            this.BatchSizeExport = configuration.IsSharePointOnPremise(true)
                                       ? configuration.SharePointOnPremiseBatchSizeExport
                                       : configuration.SharePointBatchSizeExport;
        }

        public bool IsEnvironmentScan { get; set; }

        public int BatchSizeExport { get; }

        public InternalSharePointList Library { get; set; }

        public string ListUniqueId { get; set; }

        public Delegates.ProcessReportItemDelegate ProcessReportItem { get; set; }

        public Delegates.ProcessOneDriveItemDelegate ProcessItem { get; set; }

        public int RetryCount { get; set; }

        public string SiteUrl { get; }

        public IUserStatistics Statistics { get; set; }

        public bool TestRead { get; set; }

        public SharePointScanProcessUserContext UserContext { get; set; }

        public string PagingInfo { get; set; }

        public string UserId { get; set; }

        public SharePointDocumentLibrary SharePointDocumentLibrary { get; set; }

        public string ListServerRelativeUrl { get; set; }

        public string GoogleFolder { get; set; }

        public bool IsGoogle { get; set; }

        public Delegates.PreProcessDelegate PreProcess { get; set; }

        public bool IsGoogleSharedDrive { get; set; }

        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        public List<string> CustomFields { get; set; } = new List<string>();
    }
}
