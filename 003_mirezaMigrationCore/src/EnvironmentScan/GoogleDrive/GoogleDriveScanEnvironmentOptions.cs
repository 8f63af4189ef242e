namespace mireza.Migration.Core.EnvironmentScan.GoogleDrive
{
    public class GoogleDriveScanEnvironmentOptions : BaseScanEnvironmentOptions
    {
        public override EnvironmentScanReportType ReportType => EnvironmentScanReportType.GoogleApps;
    }
}
