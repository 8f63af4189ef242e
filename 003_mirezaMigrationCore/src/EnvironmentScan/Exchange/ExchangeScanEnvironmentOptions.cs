/*
 * Scan options with the report type fixed to Exchange; all other settings come from
 * BaseScanEnvironmentOptions.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
namespace mireza.Migration.Core.EnvironmentScan.Exchange
{
    public class ExchangeScanEnvironmentOptions: BaseScanEnvironmentOptions
    {
        public override EnvironmentScanReportType ReportType => EnvironmentScanReportType.Exchange;
    }
}
