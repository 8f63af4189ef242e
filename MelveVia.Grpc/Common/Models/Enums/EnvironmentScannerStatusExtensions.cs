namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary>
    /// Whether an environment scan is still running: the states a scan passes through before it
    /// ends (completed, failed, stopped or canceled), including Stopping, during which it has not
    /// ended yet.
    /// </summary>
    public static class EnvironmentScannerStatusExtensions
    {
        public static bool IsInProgress(this EnvironmentScannerStatus status)
        {
            switch (status)
            {
                case EnvironmentScannerStatus.Processing:
                case EnvironmentScannerStatus.UpdateStatistics:
                case EnvironmentScannerStatus.Preparing:
                case EnvironmentScannerStatus.Running:
                case EnvironmentScannerStatus.Scanning:
                case EnvironmentScannerStatus.InProgress:
                case EnvironmentScannerStatus.Stopping:
                    return true;
                default:
                    return false;
            }
        }
    }
}
