namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary>
    /// OfficeCoExistenceProgressStepStatus as the callers of the gRPC channel use it.
    /// </summary>
    public enum OfficeCoExistenceProgressStepStatus
    {
        Cancelled,
        Completed,
        CompletedWithErrors,
        Done,
        Failed,
        Finished,
        FinishedWithWarning,
        Paused,
        Processing,
        Running,
        Skipped
    }
}
