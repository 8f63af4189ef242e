/*
 * Scan options with the report type fixed to Dropbox; all other settings come from
 * BaseScanEnvironmentOptions.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
namespace mireza.Migration.Core.EnvironmentScan.Dropbox
{
    public class DropboxScanEnvironmentOptions : BaseScanEnvironmentOptions
    {
        public override EnvironmentScanReportType ReportType => EnvironmentScanReportType.Dropbox;
    }
}
