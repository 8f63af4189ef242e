namespace MelveVia.Grpc.Protos.MigrationExecution
{
    /// <summary>
    /// A migration's state as the services report it over gRPC (the process states are mapped to it by
    /// mireza.Migration.MigrationProcess.Extensions.ToMigrationState).
    /// </summary>
    public enum MigrationState
    {
        Unknown,
        NotStarted,
        Running,
        Stopping,
        Completed,
        CompletedWithWarnings
    }
}
