/*
 * Scan options with the report type fixed to FileSystem; all other settings come from
 * BaseScanEnvironmentOptions.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
namespace mireza.Migration.Core.EnvironmentScan.FileSystem
{
    public class FileSystemScanEnvironmentOptions : BaseScanEnvironmentOptions
    {
        public override EnvironmentScanReportType ReportType => EnvironmentScanReportType.FileSystem;
    }
}
