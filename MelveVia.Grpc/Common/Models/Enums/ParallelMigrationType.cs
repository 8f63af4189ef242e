namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary>
    /// ParallelMigrationType as the callers of the gRPC channel use it.
    /// </summary>
    public enum ParallelMigrationType
    {
        Document,
        External,
        ImportSessionManager,
        Internal,
        LinkParser,
        MigrationItems,
        NonParallel,
        None,
        ParallelDocuments
    }
}
