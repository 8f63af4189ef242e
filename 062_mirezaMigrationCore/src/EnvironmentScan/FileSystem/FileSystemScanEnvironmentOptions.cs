/*
 * Base scan options with the report type fixed to FileSystem, for file system sources.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace mireza.Migration.Core.EnvironmentScan.FileSystem {
  public class FileSystemScanEnvironmentOptions : BaseScanEnvironmentOptions {
    public override EnvironmentScanReportType ReportType => EnvironmentScanReportType.FileSystem;
  }
}
