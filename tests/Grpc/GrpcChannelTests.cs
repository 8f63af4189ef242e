using System.Net;
using System.Net.Sockets;
using MelveVia.Grpc.Clients;
using MelveVia.Grpc.Common.Configs;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Services;

namespace Tests.Grpc
{
    public class GrpcChannelTests
    {
        /// <summary>The secondary service's side of the channel: records what reaches it.</summary>
        private sealed class RecordingSecondary : ISecondaryMigrationService
        {
            public readonly List<ItemToMigrate> Started = new List<ItemToMigrate>();
            public readonly List<string> Stopped = new List<string>();
            public bool TemporaryStopped => false;
            public void Stop(string migrationId, StopReason stopReason = StopReason.Complete) => Stopped.Add(migrationId + ":" + stopReason);
            public void MigrationCompleted(string migrationId) { }
            public Task<int> GetCurrentlyProccessedItemsCountAsync(string migrationId = null) => Task.FromResult(Started.Count);
            public int GetCurrentlyProccessedItemsCount(string migrationId = null) => Started.Count;
            public void StartItemMigration(ItemToMigrate item) => Started.Add(item);
            public void StopMigrateItem(ItemToMigrate item) { }
            public void RestartMigrateItem(ItemToMigrate item) { }
            public void Dispose(bool isShutdown) { }
            public int GetTotalActiveMigrationWorkers() => Started.Count * 2;
            public Dictionary<string, List<SecondaryServiceProcessingItem>> GetState() => new Dictionary<string, List<SecondaryServiceProcessingItem>>();
            public PendingOperation GetPendingOperation() => default(PendingOperation);
            public void KillMigrationItemProcess(string migrationId, string id) { }
        }

        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public async Task SecondaryClientReachesTheHostedSecondaryService()
        {
            var ports = new GrpcServicePortsConfig { SecondaryServicePort = FreePort() };
            var secondary = new RecordingSecondary();
            var server = new GrpcServicesFactory(null, null, new Lazy<ISecondaryMigrationService>(() => secondary), null, ports: ports)
                .BuildGrpcSecondaryMigrationService();
            server.Start();
            try
            {
                var client = new GrpcClientsFactory(ports: ports).BuildSecondaryMigrationServiceClient("127.0.0.1");

                client.StartItemMigration(new ItemToMigrate { Id = "item-1", MigrationProcessId = "migration-1" });
                client.Stop("migration-1", StopReason.Complete);

                Assert.Equal("item-1", Assert.Single(secondary.Started).Id);
                Assert.Equal("migration-1", secondary.Started[0].MigrationProcessId);
                Assert.Equal(new[] { "migration-1:" + StopReason.Complete }, secondary.Stopped);
                Assert.Equal(2, client.GetTotalActiveMigrationWorkers());
                Assert.Equal(1, await client.GetCurrentlyProccessedItemsCountAsync("migration-1"));
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
