/*
 * Base scan options with the report type fixed to HostedExchange, for hosted Exchange sources.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace mireza.Migration.Core.EnvironmentScan.HostedExchange {
  public class HostedExchangeScanEnvironmentOptions : BaseScanEnvironmentOptions {
    public override EnvironmentScanReportType ReportType => EnvironmentScanReportType.HostedExchange;
  }
}
