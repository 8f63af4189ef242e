using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
namespace mireza.Migration.Core.EnvironmentScan.ConsumerOutlook
{
    /// <summary>
    ///     Scan Environment Options for consumer Outlook
    /// </summary>
    public class ConsumerOutlookScanEnvironmentOptions : BaseScanEnvironmentOptions
    {
        /// <summary>
        ///     Base constructor of ScanEnvironmentOptions.
        /// </summary>
        public ConsumerOutlookScanEnvironmentOptions()
        {
        }

        /// <summary>
        /// Always ConsumerOutlook, so the report type cannot be set from outside.
        /// </summary>
        public override EnvironmentScanReportType ReportType
        {
            get { return EnvironmentScanReportType.ConsumerOutlook; }
        }
    }
}
