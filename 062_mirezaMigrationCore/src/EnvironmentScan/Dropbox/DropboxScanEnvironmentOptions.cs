/*
 * Scan options for a Dropbox environment scan. The class adds nothing to the base options except
 * overriding ReportType to return Dropbox.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace mireza.Migration.Core.EnvironmentScan.Dropbox
{
    public class DropboxScanEnvironmentOptions : BaseScanEnvironmentOptions
    {
        public DropboxScanEnvironmentOptions()
        {

        }

        public override EnvironmentScanReportType ReportType => EnvironmentScanReportType.Dropbox;
    }
}
