namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary>
    /// MigrationServiceState as the callers of the gRPC channel use it.
    /// </summary>
    public enum MigrationServiceState
    {
        Stopped,
        Running,
        Upgrading
    }
}
