/*
 * Scan options for SharePoint; ReportType is fixed to EnvironmentScanReportType.SharePoint and
 * everything else comes from BaseScanEnvironmentOptions.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
namespace mireza.Migration.Core.EnvironmentScan.SharePoint
{
    public class SharePointScanEnvironmentOptions
        : BaseScanEnvironmentOptions
    {
        public SharePointScanEnvironmentOptions()
        {
        }
        public override EnvironmentScanReportType ReportType
        {
            get { return EnvironmentScanReportType.SharePoint; }
        }
    }
}
