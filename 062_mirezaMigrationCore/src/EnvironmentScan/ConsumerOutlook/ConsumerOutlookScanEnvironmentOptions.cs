/*
 * Scan options whose ReportType always reads ConsumerOutlook; every other member comes from
 * BaseScanEnvironmentOptions.
 */
using MelveVia.Grpc.Common.Models;
namespace mireza.Migration.Core.EnvironmentScan.ConsumerOutlook
{
    public class ConsumerOutlookScanEnvironmentOptions : BaseScanEnvironmentOptions
    {
        public ConsumerOutlookScanEnvironmentOptions()
        {
        }

        /// <summary>
        /// Overrides only the getter, so the inherited protected setter still writes a field that
        /// this getter never reads.
        /// </summary>
        public override MelveVia.Grpc.Common.Models.Enums.EnvironmentScanReportType ReportType
        {
            get
            {
                return MelveVia.Grpc.Common.Models.Enums.EnvironmentScanReportType.ConsumerOutlook;
            }
        }
    }
}
