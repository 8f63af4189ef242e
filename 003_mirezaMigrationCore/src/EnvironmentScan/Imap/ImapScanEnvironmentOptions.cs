/*
 * Scan options for IMAP sources. Its one member fixes ReportType to
 * EnvironmentScanReportType.Imap.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
namespace mireza.Migration.Core.EnvironmentScan.Imap
{
    public class ImapScanEnvironmentOptions : BaseScanEnvironmentOptions
    {
        public override EnvironmentScanReportType ReportType => EnvironmentScanReportType.Imap;
    }
}
