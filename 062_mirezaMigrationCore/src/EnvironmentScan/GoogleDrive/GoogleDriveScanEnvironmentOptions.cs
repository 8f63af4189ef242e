/*
 * Base scan options with the report type fixed to GoogleDriveFilesReport, the same type the Drive
 * report items tag themselves with.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace mireza.Migration.Core.EnvironmentScan.GoogleDrive {
  public class GoogleDriveScanEnvironmentOptions : BaseScanEnvironmentOptions {
    public override global::MelveVia.Grpc.Common.Models.Enums.EnvironmentScanReportType ReportType => global::MelveVia.Grpc.Common.Models.Enums.EnvironmentScanReportType.GoogleDriveFilesReport;

  }
}
