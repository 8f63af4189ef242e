/*
 * Google Drive report item with the report type fixed to GoogleApps, holding parent ids and flags
 * for native documents, migratability and external sharing.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System.Collections.Generic;

namespace mireza.Migration.Core.EnvironmentScan.GoogleDrive
{
    public class DriveReportItem : ReportItemBase
    {
        public DriveReportItem(): base(EnvironmentScanReportType.GoogleApps) { }

        /// <summary>
        /// The constructor does not set this list, so it stays null until assigned.
        /// </summary>
        public List<string> ParentIds { get; set; }

        public bool IsGoogleDocument {get;set;}
        public bool IsMigratable { get; set; }
        public bool IsExternallyShared { get; set; }
    }
}
