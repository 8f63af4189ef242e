/*
 * Scanner states: None through Stopping are fixed at 0 to 6. Canceled is then 7, and each later
 * name adds one, ending with Unknown at 17.
 */
namespace MelveVia.Grpc.Common.Models.Enums
{
    public enum EnvironmentScannerStatus
    {
        None = 0,
        Processing = 1,
        UpdateStatistics = 2,
        Error = 3,
        Complete = 4,
        Stopped = 5,
        Stopping = 6,
        Canceled,
        Completed,
        Failed,
        InProgress,
        NoStatus,
        NotStarted,
        Preparing,
        Running,
        Scanning,
        ScanningCanceled,
        Unknown
    }
}
