/*
 * Scan options whose ReportType always reads ConsumerYahoo; every other member comes from
 * BaseScanEnvironmentOptions.
 */
using MelveVia.Grpc.Common.Models;
namespace mireza.Migration.Core.EnvironmentScan.ConsumerYahoo
{
    public class ConsumerYahooScanEnvironmentOptions : BaseScanEnvironmentOptions
    {
        public ConsumerYahooScanEnvironmentOptions()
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
                return MelveVia.Grpc.Common.Models.Enums.EnvironmentScanReportType.ConsumerYahoo;
            }
        }
    }
}
