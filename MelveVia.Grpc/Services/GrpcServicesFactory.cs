using System;
using MelveVia.Grpc.Common.Configs;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Server;
using MelveVia.Grpc.Services.Interfaces;
using PoweredBy.MigrationInterface;
using PoweredBy.ResultsProvider;

namespace MelveVia.Grpc.Services
{
    /// <summary>
    /// Builds the servers of the migration service process. Each hands its calls to the process's
    /// own implementation: the primary to IPrimaryMigrationService and the events of the
    /// secondaries to IEventsSubscriber (plus the tools, connection tests, e-mail notifications and
    /// folder explorer the portal calls), the secondary to ISecondaryMigrationService, the
    /// results-and-logs server to ILogsService and the item results (IResultsService). The
    /// implementations are resolved only when their server is built; one the container lacks
    /// fails only the server that needs it.
    /// </summary>
    public class GrpcServicesFactory : IGrpcServicesFactory
    {
        private readonly Lazy<IPrimaryMigrationService> _primary;
        private readonly Lazy<IEventsSubscriber> _eventsSubscriber;
        private readonly Lazy<ISecondaryMigrationService> _secondary;
        private readonly Lazy<ILogsService> _logs;
        private readonly Lazy<IToolsService> _tools;
        private readonly Lazy<ITestConnectionService> _testConnection;
        private readonly Lazy<IEmailNotificationsService> _emailNotifications;
        private readonly Lazy<IServiceController> _serviceController;
        private readonly Lazy<IFolderExplorerService> _folderExplorer;
        private readonly Lazy<IResultsService> _results;
        private readonly GrpcServicePortsConfig _ports;

        public GrpcServicesFactory(
            Lazy<IPrimaryMigrationService> primary = null,
            Lazy<IEventsSubscriber> eventsSubscriber = null,
            Lazy<ISecondaryMigrationService> secondary = null,
            Lazy<ILogsService> logs = null,
            Lazy<IToolsService> tools = null,
            Lazy<ITestConnectionService> testConnection = null,
            Lazy<IEmailNotificationsService> emailNotifications = null,
            Lazy<IServiceController> serviceController = null,
            GrpcServicePortsConfig ports = null,
            Lazy<IFolderExplorerService> folderExplorer = null,
            Lazy<IResultsService> results = null)
        {
            _primary = primary;
            _eventsSubscriber = eventsSubscriber;
            _secondary = secondary;
            _logs = logs;
            _tools = tools;
            _testConnection = testConnection;
            _emailNotifications = emailNotifications;
            _serviceController = serviceController;
            _folderExplorer = folderExplorer;
            _results = results;
            _ports = ports ?? GrpcServicePortsConfig.Load();
        }

        public IGrpcPrimaryMigrationService BuildGrpcPrimaryMigrationService()
        {
            var host = new GrpcServiceHost(_ports.PrimaryServicePort)
                .Bind(Required(_primary, nameof(IPrimaryMigrationService)))
                .Bind(Required(_eventsSubscriber, nameof(IEventsSubscriber)));
            if (_tools != null) host.Bind(_tools.Value);
            if (_testConnection != null) host.Bind(_testConnection.Value);
            if (_emailNotifications != null) host.Bind(_emailNotifications.Value);
            if (_folderExplorer != null) host.Bind(_folderExplorer.Value);
            return new GrpcHostedService(host);
        }

        public IGrpcSecondaryMigrationService BuildGrpcSecondaryMigrationService()
        {
            var host = new GrpcServiceHost(_ports.SecondaryServicePort)
                .Bind(Required(_secondary, nameof(ISecondaryMigrationService)));
            if (_serviceController != null) host.Bind(_serviceController.Value);
            return new GrpcHostedService(host);
        }

        /// <summary>
        /// Every service process serves its logs, the primary one and the secondary ones alike.
        /// </summary>
        public IGrpcResultsLogsService BuildResultsLogsService(bool isPrimaryMigrationService)
        {
            var host = new GrpcServiceHost(_ports.ResultsLogsServicePort)
                .Bind<IResultsLogsService>(new ResultsLogsService(Required(_logs, nameof(ILogsService))));
            if (_results != null) host.Bind(_results.Value);
            return new GrpcHostedService(host);
        }

        private static T Required<T>(Lazy<T> value, string name) where T : class
        {
            return value?.Value ?? throw new InvalidOperationException($"No {name} is registered for the gRPC server");
        }
    }
}
