namespace mireza.Migration.Core.EnvironmentScan.Exchange
{
    public class ExchangeScanEnvironmentOptions: BaseScanEnvironmentOptions
    {
        /// <summary>
        /// Always reports as an Exchange scan.
        /// </summary>
        public override EnvironmentScanReportType ReportType => EnvironmentScanReportType.Exchange;
    }
}
