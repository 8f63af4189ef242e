using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
namespace mireza.Migration.Core.EnvironmentScan.Box
{
    /// <summary>
    ///     Scan Environment Options for Box
    /// </summary>
    public class BoxScanEnvironmentOptions : BaseScanEnvironmentOptions
    {
        /// <summary>
        ///     Base constructor of ScanEnvironmentOptions.
        /// </summary>
        public BoxScanEnvironmentOptions()
        {
        }

        /// <summary>
        /// Fixed to Box, so JSON cannot change the report type.
        /// </summary>
        public override EnvironmentScanReportType ReportType
        {
            get { return EnvironmentScanReportType.Box; }
        }
    }
}
