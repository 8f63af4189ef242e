/*
 * Base scan options with the report type fixed to Imap, for IMAP sources.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace mireza.Migration.Core.EnvironmentScan.Imap {
  public class ImapScanEnvironmentOptions : BaseScanEnvironmentOptions {
    public override EnvironmentScanReportType ReportType => EnvironmentScanReportType.Imap;

  }
}
