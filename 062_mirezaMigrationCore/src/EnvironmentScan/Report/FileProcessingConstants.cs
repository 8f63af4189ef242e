namespace mireza.Migration.Core.EnvironmentScan.Report
{
    /// <summary>Names of the CSV files that the mail environment scan writes to its output folder.</summary>
    public static class FileProcessingConstants
    {
        public const string MailScanReportFilename = "EnvironmentScan_MailReport.csv";
        public const string ScanErrorsReportFilename = "EnvironmentScan_ScanErrorReport.csv";
    }
}
