/*
 * Base scan options with the report type fixed to ExchangeScan, for Exchange sources; every other
 * setting comes from the base.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace mireza.Migration.Core.EnvironmentScan.Exchange {
  public class ExchangeScanEnvironmentOptions : BaseScanEnvironmentOptions {
    public override MelveVia.Grpc.Common.Models.Enums.EnvironmentScanReportType ReportType => MelveVia.Grpc.Common.Models.Enums.EnvironmentScanReportType.ExchangeScan;
  }
}
