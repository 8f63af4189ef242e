namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary>
    /// LargeFileUploadState as the callers of the gRPC channel use it.
    /// </summary>
    public enum LargeFileUploadState
    {
        Error,
        Processing,
        Ready
    }
}
