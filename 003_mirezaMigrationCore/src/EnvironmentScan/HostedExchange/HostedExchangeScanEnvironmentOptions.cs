/*
 * Scan options for hosted Exchange sources. ReportType is fixed to
 * EnvironmentScanReportType.HostedExchange, and everything else comes from the base options.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
namespace mireza.Migration.Core.EnvironmentScan.HostedExchange
{
    public class HostedExchangeScanEnvironmentOptions : BaseScanEnvironmentOptions
    {
        
        public HostedExchangeScanEnvironmentOptions()
        {
        }

        public override EnvironmentScanReportType ReportType => EnvironmentScanReportType.HostedExchange;
    }
}
