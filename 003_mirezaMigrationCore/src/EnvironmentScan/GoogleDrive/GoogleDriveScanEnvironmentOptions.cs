/*
 * Scan options with the report type fixed to GoogleApps; all other settings come from
 * BaseScanEnvironmentOptions.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
namespace mireza.Migration.Core.EnvironmentScan.GoogleDrive
{
    public class GoogleDriveScanEnvironmentOptions : BaseScanEnvironmentOptions
    {
        public override EnvironmentScanReportType ReportType => EnvironmentScanReportType.GoogleApps;
    }
}
