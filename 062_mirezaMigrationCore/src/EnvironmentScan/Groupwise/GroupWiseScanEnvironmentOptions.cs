/*
 * Base scan options with the report type fixed to GroupWiseScan, for GroupWise sources.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace mireza.Migration.Core.EnvironmentScan.Groupwise {
  public class GroupWiseScanEnvironmentOptions : BaseScanEnvironmentOptions {
    public override EnvironmentScanReportType ReportType => EnvironmentScanReportType.GroupWiseScan;
  }
}
