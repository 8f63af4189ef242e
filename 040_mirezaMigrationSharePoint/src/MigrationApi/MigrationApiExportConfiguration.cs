/*
 * Carries the settings for exporting one SharePoint list. Site URL, list id and list URL are
 * required and checked at construction; the rest can be set afterwards. MigrationApiExportService
 * reads MaxItemsPerBatch to split the list into read jobs, and copies the scan flag, item
 * callback, user context and shared drive flag into the manifest reader options.
 */
using System;
using mireza.Common;
using mireza.Migration.Core.OneDriveSharePoint;
using static mireza.Migration.Core.OneDriveSharePoint.Delegates;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.Core.EnvironmentScan.SharePoint;

namespace mireza.Migration.SharePoint.MigrationApi
{
    public class MigrationApiExportConfiguration : IMigrationExportConfiguration
    {
        private readonly Guid listId;

        private readonly string siteUrl;


        private bool isEnvironmentScan = false;


        /// <summary>
        /// File count above which the export service stops using one read job and splits the work
        /// by folder.
        /// </summary>
        private int maxItemsPerBatch = 1000000;
        private string listUrl;

        public MigrationApiExportConfiguration(string siteUrl, Guid listId, string listUrl )
        {
            ThrowIf.Argument.IsEmpty(siteUrl, "siteUrl");
            ThrowIf.Argument.IsEmpty(listId, "listId");
            ThrowIf.Argument.IsEmpty(listUrl, "listUrl");

            this.siteUrl = siteUrl;
            ListUrl = listUrl;
            this.listId = listId;
        }

        public Guid ListId => listId;

        public int MaxItemsPerBatch { get => maxItemsPerBatch; set => maxItemsPerBatch = value; }

        public string ListUrl { get => listUrl; set => listUrl = value; }

        public string SiteUrl => siteUrl;

        public bool IsEnvironmentScan { get => isEnvironmentScan;  set => isEnvironmentScan = value; }

        public ProcessReportItemDelegate ProcessItem { get; set; }

        public SharePointScanProcessUserContext SharePointUserContext { get; set; }

        public bool IsGoogleSharedDrive { get; set; } = false;
    }
}
