/*
 * Scan options whose report type is fixed to OneDrive, with every other setting taken from
 * BaseScanEnvironmentOptions.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace mireza.Migration.Core.EnvironmentScan.SharePoint
{
    public class OneDriveScanEnvironmentOptions : MelveVia.Grpc.Common.Models.BaseScanEnvironmentOptions
    {
        public OneDriveScanEnvironmentOptions() { }

        public override EnvironmentScanReportType ReportType => EnvironmentScanReportType.OneDrive;
    }
}
