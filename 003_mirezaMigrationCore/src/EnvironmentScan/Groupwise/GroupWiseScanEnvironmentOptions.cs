/*
 * Scan options for GroupWise sources. ReportType is the only override and always returns
 * EnvironmentScanReportType.GroupWise.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
namespace mireza.Migration.Core.EnvironmentScan.Groupwise
{
    public class GroupWiseScanEnvironmentOptions : BaseScanEnvironmentOptions
    {
        
        public GroupWiseScanEnvironmentOptions()
        {
           
        }

        public override EnvironmentScanReportType ReportType => EnvironmentScanReportType.GroupWise;
    }
}
