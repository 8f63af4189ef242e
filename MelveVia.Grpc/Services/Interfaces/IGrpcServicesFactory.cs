namespace MelveVia.Grpc.Services.Interfaces
{
    /// <summary>
    /// Builds the gRPC servers of the migration service process.
    /// </summary>
    public interface IGrpcServicesFactory
    {
        IGrpcPrimaryMigrationService BuildGrpcPrimaryMigrationService();
        IGrpcSecondaryMigrationService BuildGrpcSecondaryMigrationService();
        IGrpcResultsLogsService BuildResultsLogsService(bool isPrimaryMigrationService);
    }
}
