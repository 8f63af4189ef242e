using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Configs;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Utils;
using NLog;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace MelveVia.Grpc.Clients
{
    /// <summary>
    /// Builds the clients of the channel. The primary service's host is the one the primary
    /// service guard reads from the master registry (this machine when there is none); the web
    /// portal's host is the portal URL the portal writes to that registry; the ports come from
    /// GrpcServicePortsConfig.
    /// </summary>
    public class GrpcClientsFactory : IGrpcClientsFactory
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly GrpcServicePortsConfig _ports;
        private readonly IMasterRegistryRepository _masterRegistry;
        private readonly IPrimaryServiceGuard _primaryServiceGuard;
        private readonly ConcurrentDictionary<string, GrpcServiceExecuter> _executers = new ConcurrentDictionary<string, GrpcServiceExecuter>(StringComparer.OrdinalIgnoreCase);

        public GrpcClientsFactory(IMasterRegistryRepository masterRegistry = null, IPrimaryServiceGuard primaryServiceGuard = null, GrpcServicePortsConfig ports = null)
        {
            _masterRegistry = masterRegistry;
            _primaryServiceGuard = primaryServiceGuard;
            _ports = ports ?? GrpcServicePortsConfig.Load();
        }

        private TimeSpan Deadline => TimeSpan.FromSeconds(Math.Max(1, _ports.CallDeadlineSeconds));

        /// <summary>
        /// One channel per "host:port", shared by the clients built for it. A rebuild (after a
        /// deadline error) puts a new channel in its place; clients still holding the old one keep
        /// using it.
        /// </summary>
        private GrpcServiceExecuter Executer(string address, int defaultPort, bool recreate = false)
        {
            string target = GrpcAddress.Target(address, defaultPort);
            if (!recreate)
            {
                return _executers.GetOrAdd(target, t => new GrpcServiceExecuter(t, Deadline));
            }

            var fresh = new GrpcServiceExecuter(target, Deadline);
            _executers[target] = fresh;
            return fresh;
        }

        public IPrimaryMigrationServiceClient BuildPrimaryMigrationServiceClient(bool recreate = false)
        {
            return new PrimaryMigrationServiceClient(PrimaryExecuter(recreate));
        }

        public ISecondaryMigrationServiceClient BuildSecondaryMigrationServiceClient(string address, bool recreate = false)
        {
            var executer = Executer(address, _ports.SecondaryServicePort, recreate);
            return GrpcServiceProxy<ISecondaryMigrationServiceClient, ISecondaryMigrationService>.Create(executer);
        }

        public IWebServiceClient BuildWebServiceClient()
        {
            string host = null;
            try
            {
                host = _masterRegistry?.Get()?.PrimaryServiceUrl;
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Could not read the web portal's address from the master registry");
            }

            var executer = Executer(HostOnly(host), _ports.WebServicePort);
            return GrpcServiceProxy<IWebServiceClient, IWebServiceClient>.Create(executer);
        }

        public IToolsService BuildToolsClientService()
        {
            return GrpcServiceProxy<IToolsService, IToolsService>.Create(PrimaryExecuter(false));
        }

        /// <summary>The portal's older client interface of the primary (054), over the primary's gRPC contract.</summary>
        public PoweredBy.MigrationInterface.IMigrationService BuildMigrationServiceClient()
        {
            return GrpcServiceProxy<PoweredBy.MigrationInterface.IMigrationService, IPrimaryMigrationService>.Create(PrimaryExecuter(false));
        }

        public ITestConnectionService BuildTestConnectionClientService()
        {
            return GrpcServiceProxy<ITestConnectionService, ITestConnectionService>.Create(PrimaryExecuter(false));
        }

        public IEmailNotificationsService BuildEmailNotificationsClientService()
        {
            return GrpcServiceProxy<IEmailNotificationsService, IEmailNotificationsService>.Create(PrimaryExecuter(false));
        }

        public IResultsLogsServiceClient BuildResultsLogsServiceClient(string machineName)
        {
            return new ResultsLogsServiceClient(Executer(machineName, _ports.ResultsLogsServicePort));
        }

        public IServiceControllerClient BuildServiceControllerClient(string serviceName)
        {
            var executer = Executer(serviceName, _ports.SecondaryServicePort);
            return new ServiceControllerClient(executer);
        }

        private GrpcServiceExecuter PrimaryExecuter(bool recreate)
        {
            string host = null;
            try
            {
                host = _primaryServiceGuard != null
                    ? _primaryServiceGuard.GetPrimaryServiceHost()
                    : _masterRegistry?.Get()?.MasterEndpoint;
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Could not read the primary service's host from the master registry");
            }

            if (recreate)
            {
                Logger.Info("Building a new client for the primary migration service at {0}", host ?? "this machine");
            }

            return Executer(host, _ports.PrimaryServicePort, recreate);
        }

        private static string HostOnly(string endpoint)
        {
            if (string.IsNullOrWhiteSpace(endpoint)) return endpoint;
            if (Uri.TryCreate(endpoint, UriKind.Absolute, out var uri) && endpoint.Contains("://")) return uri.Host;
            int colon = endpoint.LastIndexOf(':');
            return colon > 0 ? endpoint.Substring(0, colon) : endpoint;
        }

        private sealed class ServiceControllerClient : IServiceControllerClient
        {
            private readonly GrpcServiceExecuter _executer;

            public ServiceControllerClient(GrpcServiceExecuter executer)
            {
                _executer = executer;
            }

            public Task Upgrade(string installerUrl, string version)
            {
                return _executer.CallAsync(typeof(IServiceController).FullName, nameof(IServiceController.Upgrade),
                    new object[] { installerUrl, version }, null);
            }
        }
    }
}
