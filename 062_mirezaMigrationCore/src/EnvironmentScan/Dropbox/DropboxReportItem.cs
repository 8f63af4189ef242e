
/*
 * A report item for Dropbox scans. The constructor fixes the report type to Dropbox, and the item
 * adds a flag for whether all users belong to one team.
 */
using MelveVia.Grpc.Common.Models.Enums;

namespace mireza.Migration.Core.EnvironmentScan.Dropbox
{
    public class DropboxReportItem : ReportItemBase
    {
        public DropboxReportItem() : base(EnvironmentScanReportType.Dropbox)
        {
            
        }

        public bool AllUsersFromSameTeam { get; set; }        
    }
}
