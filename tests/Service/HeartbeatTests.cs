using System.Net;
using System.Net.Sockets;
using MelveVia.Grpc.Clients;
using MelveVia.Grpc.Common.Configs;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Common.Server;
using Microsoft.Extensions.Options;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Settings;
using PoweredBy.MasterService;
using PoweredBy.MasterService.ServiceSettings;
using PoweredBy.MigrationInterface.Grpc;

namespace Tests.Service
{
    /// <summary>
    /// M4: a secondary's heartbeat goes through the gRPC events publisher to the primary's events
    /// subscriber, where the secondaries' controller keeps it alive or declares it dead.
    /// </summary>
    public class HeartbeatTests
    {
        private sealed class NoSettings : IServiceSettingsResolver
        {
            public void CheckServiceSettings() { }
            public PrimaryServiceSettings GetPrimaryServiceSettings() => null;
            public SecondaryServiceSettings GetSecondaryServiceSettings(string machineName) => null;
        }

        private sealed class NoServices : IMigrationServicesRepository
        {
            public void InsertOrUpdate(string serviceId, MigrationServiceState state, string version, DateTime updatedOn) { }
            public IEnumerable<MigrationServiceEntry> GetActive(int minutesThreshold = 10) => new MigrationServiceEntry[0];
            public IEnumerable<MigrationServiceEntry> GetAll() => new MigrationServiceEntry[0];
            public int DeleteOutdated(int daysThreshold = 10) => 0;
            public MigrationServiceEntry GetByServiceId(string serviceId) => null;
        }

        private sealed class NoDefaults : IServiceSettingsDefaultsCache
        {
            public SecondaryServiceSettingsDefaults GetSecondary(string secondaryId) => null;
            public void UpsertSecondary(string secondaryId, SecondaryServiceSettingsDefaults defaults) { }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static async Task Beat(GrpcServicePortsConfig ports, string host, int maxUsers)
        {
            await new EventsPublisher(new GrpcClientsFactory(ports: ports)).PublishSecondaryServiceHeartbeat(new HeartbeatEventArgs
            {
                HostName = host, VmName = host, MaxUsers = maxUsers, SessionId = Guid.NewGuid(), Version = "1.0.0",
                State = new Dictionary<string, List<SecondaryServiceProcessingItem>>()
            });
        }

        [Fact]
        public async Task HeartbeatRegistersTheSecondaryAndSilenceMakesItDead()
        {
            var ports = new GrpcServicePortsConfig { PrimaryServicePort = FreePort() };
            var subscriber = new EventsSubscriber();
            var host = new GrpcServiceHost(ports.PrimaryServicePort).Bind<IEventsSubscriber>(subscriber);
            host.Start();
            try
            {
                // Alive: the default dead timeout (minutes) keeps a fresh secondary in the list.
                var alive = new SlaveServicesController(subscriber, new GrpcClientsFactory(ports: ports),
                    Options.Create(new ServiceConfig()), new NoSettings(), new NoServices(), new NoDefaults());
                await Beat(ports, "secondary-1", 3);
                PoweredBy.MasterService.Models.SlaveService registered = null;
                for (var i = 0; i < 50 && registered == null; i++)
                {
                    await Task.Delay(100);
                    registered = alive.GetActiveServices().FirstOrDefault(s => s.SlaveId == "secondary-1");
                }

                Assert.NotNull(registered);
                Assert.Equal(3, registered.MaxUsers);

                // Dead: with a zero timeout the next sweep declares the silent secondary dead, which
                // is what makes the primary requeue its items.
                var dead = new TaskCompletionSource<string>();
                var strict = new SlaveServicesController(subscriber, new GrpcClientsFactory(ports: ports),
                    Options.Create(new ServiceConfig { SecondaryServiceDeadTimeoutMins = 0, Heartbeat = 200 }), new NoSettings(), new NoServices(), new NoDefaults());
                strict.SlaveDeadEvent += (s, e) => dead.TrySetResult(e.SlaveId);
                await Beat(ports, "secondary-2", 1);

                Assert.Same(dead.Task, await Task.WhenAny(dead.Task, Task.Delay(20000)));
                Assert.Equal("secondary-2", dead.Task.Result);
                Assert.DoesNotContain(strict.GetActiveServices(), s => s.SlaveId == "secondary-2");
            }
            finally
            {
                host.Stop();
            }
        }
    }
}
