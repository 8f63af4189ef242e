using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
namespace mireza.Migration.Core.EnvironmentScan.ConsumerYahoo
{
    /// <summary>
    ///     Scan Environment Options for consumer Yahoo
    /// </summary>
    public class ConsumerYahooScanEnvironmentOptions : BaseScanEnvironmentOptions
    {
        /// <summary>
        ///     Base constructor of ScanEnvironmentOptions.
        /// </summary>
        public ConsumerYahooScanEnvironmentOptions()
        {
        }

        /// <summary>
        /// Always ConsumerYahoo, so the report type cannot be set from outside.
        /// </summary>
        public override EnvironmentScanReportType ReportType
        {
            get { return EnvironmentScanReportType.ConsumerYahoo; }
        }
    }
}
