/*
 * Scan options for Zimbra; ReportType is fixed to EnvironmentScanReportType.Zimbra and all other
 * settings come from BaseScanEnvironmentOptions.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
namespace mireza.Migration.Core.EnvironmentScan.Zimbra
{
    public class ZimbraScanEnvironmentOptions
        : BaseScanEnvironmentOptions
    {
        public ZimbraScanEnvironmentOptions()
        {
        }
        public override EnvironmentScanReportType ReportType
        {
            get { return EnvironmentScanReportType.Zimbra; }
        }
    }
}
