namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary>
    /// SecondaryServiceStatus as the callers of the gRPC channel use it.
    /// </summary>
    public enum SecondaryServiceStatus
    {
        Running,
        NotResponding,
        Stopped,
        VersionMismatch
    }
}
