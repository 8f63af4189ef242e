/*
 * Scan options for PST scans. They add nothing to the base class except reporting their report
 * type as PstScan.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace mireza.Migration.Core.EnvironmentScan.Pst
{
    public class PstScanEnvironmentOptions : BaseScanEnvironmentOptions
    {
        public PstScanEnvironmentOptions()
            : base()
        {
        }

        public override EnvironmentScanReportType ReportType => EnvironmentScanReportType.PstScan;
    }
}
