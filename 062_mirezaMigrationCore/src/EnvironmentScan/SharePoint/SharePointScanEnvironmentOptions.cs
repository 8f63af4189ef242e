/*
 * Scan options whose report type is fixed to SharePoint, with every other setting taken from
 * BaseScanEnvironmentOptions.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace mireza.Migration.Core.EnvironmentScan.SharePoint
{
    public class SharePointScanEnvironmentOptions : MelveVia.Grpc.Common.Models.BaseScanEnvironmentOptions    
    {
        public SharePointScanEnvironmentOptions() { }

        public override EnvironmentScanReportType ReportType => EnvironmentScanReportType.SharePoint;
    }
}
