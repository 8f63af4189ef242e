/*
 * A Google Drive file entry for a report, with the report type fixed to GoogleApps, holding title,
 * user, edit and total permission counts and flags for external sharing and ownership.
 */
using MelveVia.Grpc.Common.Models.Enums;
namespace mireza.Migration.Core.EnvironmentScan.GoogleDrive
{
    public class DriveFileReportItem : ReportItemBase
    {
        public DriveFileReportItem() : base(EnvironmentScanReportType.GoogleApps) { }

        public string Title { get; set; }
        public string UserId { get; set; }
        public long PermissionCountEdit { get; set; }
        public long PermissionCountTotal { get; set; }
        public bool ExternallyShared { get; set; }
        public bool ExternallyOwned { get; set; }
    }
}
