namespace PoweredBy.MasterService.EnvironmentScan
{
    /// <summary>
    /// Keys of the environment scan service's notifications; NotificationMessage.Create takes the
    /// key and the client looks the text up in its bundle.
    /// </summary>
    internal static class LocalizationStrings
    {
        public const string AnotherScanIsRunning = nameof(AnotherScanIsRunning);
    }
}
