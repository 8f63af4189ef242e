using MelveVia.Grpc.Common.Interfaces;

namespace MelveVia.Grpc.Clients.Interfaces
{
    /// <summary>
    /// Builds the clients of the gRPC channel; hosts and ports come from the settings.
    /// </summary>
    public interface IGrpcClientsFactory
    {
        IPrimaryMigrationServiceClient BuildPrimaryMigrationServiceClient(bool recreate = false);
        ISecondaryMigrationServiceClient BuildSecondaryMigrationServiceClient(string address, bool recreate = false);
        IWebServiceClient BuildWebServiceClient();
        IToolsService BuildToolsClientService();
        PoweredBy.MigrationInterface.IMigrationService BuildMigrationServiceClient();
        ITestConnectionService BuildTestConnectionClientService();
        IEmailNotificationsService BuildEmailNotificationsClientService();
        IResultsLogsServiceClient BuildResultsLogsServiceClient(string machineName);
        IServiceControllerClient BuildServiceControllerClient(string serviceName);
    }
}
