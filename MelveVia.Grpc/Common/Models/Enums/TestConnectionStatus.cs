namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary>
    /// TestConnectionStatus as the callers of the gRPC channel use it.
    /// </summary>
    public enum TestConnectionStatus
    {
        Error,
        Fail,
        Failed,
        Success,
        Testing,
        Warning
    }
}
