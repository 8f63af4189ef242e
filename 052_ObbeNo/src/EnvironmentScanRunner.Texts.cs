/// <summary>
/// The texts the environment scan runner logs and the notification keys it sends.
/// </summary>
internal sealed partial class EnvironmentScanRunner
{
    /// <summary>Notification keys (NotificationMessage.Create takes the key; the client has the text).</summary>
    private static class NotificationMessages
    {
        public const string StartedScanning = nameof(StartedScanning);
        public const string CompletedScanning = nameof(CompletedScanning);
        public const string ScanCanceled = nameof(ScanCanceled);
        public const string FailedScanning = nameof(FailedScanning);
    }

    /// <summary>Log and exception texts.</summary>
    private static class Localization
    {
        public const string EnvironmentScanner_FailedScanning = "The environment scan failed.";
        public const string MasterServer_NotifyClient = "Could not notify the client.";
        public const string Logger_UpdateImportItemsCount = "Could not update the count of import items.";
        public const string Logger_SendScanReport = "The configuration's application name is not a project id: the scan report is not sent.";
    }
}
