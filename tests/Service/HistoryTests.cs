using MelveVia.Grpc.Clients;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.DataAccess.DbManager.Postgre;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.PostgreRepositories;
using PoweredBy.Domain.ConfigurationManagment;
using StackExchange.Redis;
using Tests.Data;

namespace Tests.Service
{
    /// <summary>
    /// M10 migration history: the portal's export of a project's history (gRPC
    /// IToolsService.ExportMigrationHistory, ProjectsController.ExportMigrationHistory) has the
    /// primary's MigrationHistoryAllocator write each migration item's history list, as the
    /// workers left it in Redis, into the import domain's history database, and marks the project
    /// as keeping its history there (StoreHistoryInSqlite); the portal polls the state.
    /// </summary>
    public class HistoryTests
    {
        private static readonly string Redis = Environment.GetEnvironmentVariable("DATA_REDIS") ?? "127.0.0.1:6379";

        [Fact]
        public void HistoryEntryWithoutHash_IsWrittenAsItsIdAlone()
        {
            // An entry loaded from a database row without hash has none; MigrationHistoryServerManager
            // pushes such entries to Redis, in the 20-byte form that ConvertToMigrationHistory reads.
            var entry = new MigrationHistoryCache { Id = Guid.NewGuid().ToString("N") + "0a0b0c0d" };

            var bytes = entry.GetBytes();

            Assert.Equal(20, bytes.Length);
            Assert.Equal(entry.Id.ToLowerInvariant(), MigrationHistoryHelper.ConvertToMigrationHistory(bytes, "anna").Id.ToLowerInvariant());
        }

        [Fact]
        public async Task ExportedHistoryOfTheProjectsItemsLandsInTheDomainsHistoryDatabase()
        {
            var database = StatsProcessorTests.NewMainDatabase();
            var retry = new RetryExecuterBase(new RetryExecuterManualConfiguration(0, 100, 1000));
            var domain = "m10-" + Guid.NewGuid().ToString("N").Substring(0, 10) + ".test";
            new DomainSqlDbManagerPostgre(database).EnsureDbUpToDate(domain, true);  // the import domain's database, as the primary creates it (MigrationDatabaseHelper)
            var customer = Guid.NewGuid();
            var user = Guid.NewGuid();
            var projects = new ProjectRepositoryPostgre(database, retry);
            var project = new ProjectEntry { Id = Guid.NewGuid(), CustomerId = customer, CreatedOn = DateTime.UtcNow, CreatedBy = user, Domain = domain };
            projects.Insert(project);
            var configurationId = Guid.NewGuid();
            new ConfigurationRepositoryPostgre(database, retry).Insert(new ConfigurationEntry
            {
                Id = configurationId, ProjectId = project.Id, Name = "m10",
                Configuration = ConfigurationUtils.SerializeConfiguration(new Configuration(), configurationId)
            }, user);
            var item = "anna@" + domain;
            new MigrationItemRepositoryPostgre(database, retry).Insert(new MigrationItem
            {
                ConfigurationId = configurationId, IdField = Guid.NewGuid().ToString(), ExportName = "anna", ImportName = item, Name = "Anna", Migrate = true
            }, user);

            // The item's history as a worker leaves it in Redis: item ids, one with its hash.
            var entries = new[]
            {
                new MigrationHistoryCache { Id = Guid.NewGuid().ToString("N") + "0a0b0c0d", Hash = Guid.NewGuid().ToString("N") + "01020304" },
                new MigrationHistoryCache { Id = Guid.NewGuid().ToString("N") + "0e0f1011", Hash = string.Empty },
            };
            using (var redis = ConnectionMultiplexer.Connect(Redis))
            {
                redis.GetDatabase((int)RedisDatabase.MigrationHistory).ListRightPush(MigrationHistoryHelper.GetKey(domain, item), entries.Select(e => (RedisValue)e.GetBytes()).ToArray());
            }

            using (var service = await MigrationServiceTests.RunningService.Start(database))
            {
                var clients = new GrpcClientsFactory(new MasterRegistryRepositoryPostgre(database, retry));
                clients.BuildToolsClientService().ExportMigrationHistory(new ExportMigrationHistoryRequest { CustomerId = customer, ProjectId = project.Id });

                var primary = clients.BuildPrimaryMigrationServiceClient();
                var state = await primary.CheckExportMigrationHistoryStateAsync();
                for (var i = 0; i < 60 && state != ExportMigrationHistoryFromRedisToSqliteState.Ended && state != ExportMigrationHistoryFromRedisToSqliteState.Faulted; i++)
                {
                    await Task.Delay(500);
                    state = await primary.CheckExportMigrationHistoryStateAsync();
                }
                Assert.True(state == ExportMigrationHistoryFromRedisToSqliteState.Ended, state + "\n" + service.Log());
            }

            Assert.True(projects.GetById(project.Id).StoreHistoryInSqlite);
            var historyDatabase = new Configuration
            {
                ApplicationName = project.Id.ToString(), MigrationPlatformImport = MigrationPlatformImport.Office365, ExchangeWsDomainName = domain,
                SqlConnectionString = database.ConnectionString, DatabaseProvider = database.DatabaseProvider, MultiServerMigration = true, UseHybridDb = true,
                StorageLocationFolder = Path.Combine(Path.GetTempPath(), "m10-" + Guid.NewGuid().ToString("N")),
            };
            historyDatabase.InitStorageContext();
            var stored = DbAccessFactory.CreateNonCached(historyDatabase, typeof(MigrationHistory), domain, true)
                .GetObjectsDeferred<MigrationHistory>(new Dictionary<string, object> { { "UserId", item } }).ToList();
            Assert.Equal(entries.Select(e => (e.Id.ToLowerInvariant(), e.Hash.ToLowerInvariant())).OrderBy(e => e.Item1),
                stored.Select(h => (h.Id.ToLowerInvariant(), (h.Hash ?? string.Empty).ToLowerInvariant())).OrderBy(e => e.Item1));
        }
    }
}
