namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary>
    /// ScanReportUploadState as the callers of the gRPC channel use it.
    /// </summary>
    public enum ScanReportUploadState
    {
        Completed,
        Error,
        Finished,
        InProgress
    }
}
