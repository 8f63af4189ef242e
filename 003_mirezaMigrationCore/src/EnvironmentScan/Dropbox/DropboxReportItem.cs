/*
 * A report item whose base type is fixed to Dropbox, with a flag on whether every user belongs to
 * one team.
 */
using MelveVia.Grpc.Common.Models.Enums;
namespace mireza.Migration.Core.EnvironmentScan.Dropbox
{
    public class DropboxReportItem : ReportItemBase
    {
        public DropboxReportItem() : base(EnvironmentScanReportType.Dropbox) { }
        public bool AllUsersFromSameTeam { get; set; }
    }
}
