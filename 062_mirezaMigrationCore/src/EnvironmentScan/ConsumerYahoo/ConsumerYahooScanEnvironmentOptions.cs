namespace mireza.Migration.Core.EnvironmentScan.ConsumerYahoo
{
    /// <summary>
    /// Scan options whose report type is always ConsumerYahoo.
    /// </summary>
    public class ConsumerYahooScanEnvironmentOptions : BaseScanEnvironmentOptions
    {
        public ConsumerYahooScanEnvironmentOptions()
        {
        }

        /// <summary>
        /// Getter only, so the report type always stays ConsumerYahoo for this class.
        /// </summary>
        public override mireza.Migration.Core.EnvironmentScan.EnvironmentScanReportType ReportType
        {
            get
            {
                return mireza.Migration.Core.EnvironmentScan.EnvironmentScanReportType.ConsumerYahoo;
            }
        }
    }
}
