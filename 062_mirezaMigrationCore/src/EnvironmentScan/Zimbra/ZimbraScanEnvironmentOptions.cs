/*
 * Scan options for Zimbra email that differ from the base options only by reporting the
 * ZimbraEmail report type.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace mireza.Migration.Core.EnvironmentScan.Zimbra
{
    public class ZimbraScanEnvironmentOptions : BaseScanEnvironmentOptions
    {
        public ZimbraScanEnvironmentOptions()
        {
        }

        public override EnvironmentScanReportType ReportType => EnvironmentScanReportType.ZimbraEmail;
    }
}
