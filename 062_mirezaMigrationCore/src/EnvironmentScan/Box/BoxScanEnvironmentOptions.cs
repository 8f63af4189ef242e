/*
 * Box scan options that only pin ReportType to EnvironmentScanReportType.Box on top of the base
 * options.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace mireza.Migration.Core.EnvironmentScan.Box
{
    public class BoxScanEnvironmentOptions : BaseScanEnvironmentOptions
    {
        public BoxScanEnvironmentOptions() { }
        public override EnvironmentScanReportType ReportType => EnvironmentScanReportType.Box;
    }
}
