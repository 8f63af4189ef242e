namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary>
    /// MigrationResultType as the callers of the gRPC channel use it.
    /// </summary>
    public enum MigrationResultType
    {
        Completed,
        Current,
        Failed,
        Failure,
        Skip,
        Success,
        Warning
    }
}
