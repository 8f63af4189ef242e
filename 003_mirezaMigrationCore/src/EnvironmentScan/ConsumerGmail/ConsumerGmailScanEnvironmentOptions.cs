using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
namespace mireza.Migration.Core.EnvironmentScan.ConsumerGmail
{
    /// <summary>
    ///     Scan Environment Options for consumer Gmail
    /// </summary>
    public class ConsumerGmailScanEnvironmentOptions : BaseScanEnvironmentOptions
    {
        /// <summary>
        ///     Base constructor of ScanEnvironmentOptions.
        /// </summary>
        public ConsumerGmailScanEnvironmentOptions()
        {
        }

        /// <summary>
        /// Always ConsumerGmail, so the report type cannot be set from outside.
        /// </summary>
        public override EnvironmentScanReportType ReportType
        {
            get { return EnvironmentScanReportType.ConsumerGmail; }
        }
    }
}
