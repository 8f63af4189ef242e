using MelveVia.Grpc.Clients;
using Dapper;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using Google.Apis.LocalStandIn;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.PostgreRepositories;
using PoweredBy.Domain.ConfigurationManagment;
using Tests.Data;
using Tests.Google;
using static Tests.Connectors.ImapConnectorTests;

namespace Tests.Service
{
    /// <summary>
    /// M6: the tools the portal calls on the primary service (055 ToolsService over the gRPC
    /// channel), against the started service program and a fresh platform database.
    /// </summary>
    [Collection("Google stand-in")]  // the import reads the Google stand-in folder (LocalStandInSettings.Root), one per process at a time
    public class ToolsServiceTests
    {
        private static IToolsService Tools(PostgreConnectionFactory database) =>
            new GrpcClientsFactory(new MasterRegistryRepositoryPostgre(database, Retry())).BuildToolsClientService();

        private static RetryExecuterBase Retry() => new RetryExecuterBase(new RetryExecuterManualConfiguration(0, 100, 1000));

        /// <summary>A project of a new customer, stored as the portal stores it.</summary>
        private static BaseToolsRequest StoreProject(PostgreConnectionFactory database)
        {
            var request = new BaseToolsRequest { ProjectId = Guid.NewGuid(), CustomerId = Guid.NewGuid(), UserId = Guid.NewGuid() };
            new ProjectRepositoryPostgre(database, Retry()).Insert(new ProjectEntry
            {
                Id = request.ProjectId, CustomerId = request.CustomerId, CreatedOn = DateTime.UtcNow, CreatedBy = request.UserId,
                Domain = "tools-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".test"
            });
            return request;
        }

        /// <summary>A project with one configuration (the row holding the serialized configuration).</summary>
        internal static BaseToolsRequest StoreConfiguration(PostgreConnectionFactory database, Configuration configuration)
        {
            var request = StoreProject(database);
            request.ConfigurationId = Guid.NewGuid();
            request.ApplicationName = request.ConfigurationId.ToString();
            new ConfigurationRepositoryPostgre(database, Retry()).Insert(new ConfigurationEntry
            {
                Id = request.ConfigurationId, ProjectId = request.ProjectId, Name = "tools-m6",
                Configuration = ConfigurationUtils.SerializeConfiguration(configuration, request.ConfigurationId)
            }, request.UserId);
            return request;
        }

        /// <summary>
        /// M6 list IMAP folders: the configuration's IMAP source (the Dovecot of CI) is read on the
        /// service from the stored configuration and its folders come back to the gRPC client. The
        /// configuration is stored once the service runs, as the portal stores it.
        /// </summary>
        [Fact]
        public async Task GetImapFolders_ListsTheFoldersOfTheConfiguredImapSource()
        {
            var database = StatsProcessorTests.NewMainDatabase();
            using (var service = await MigrationServiceTests.RunningService.Start(database))
            {
                var configuration = ImapConfiguration(Password);
                configuration.MigrationPlatform = MigrationPlatformExport.Imap;
                var request = StoreConfiguration(database, configuration);

                var result = Tools(database).GetImapFolders(request);

                Assert.True(result.Status?.Success == true, result.Status?.Message + "\n" + service.Log());
                Assert.Contains(result.Value, f => f.Equals("INBOX", StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// M6 clear caches: the Google token cache of the project's destination domain (the domain
        /// of its destination connection) is emptied in that domain's database.
        /// </summary>
        [Fact]
        public async Task ClearCacheGoogleToken_EmptiesTheTokenCacheOfTheDestinationDomain()
        {
            var database = StatsProcessorTests.NewMainDatabase();
            var request = StoreProject(database);
            // The destination domain's own database (the one the domain's caches live in).
            var domain = "tools-" + Guid.NewGuid().ToString("N").Substring(0, 10) + ".test";
            using (var platform = new Npgsql.NpgsqlConnection(database.ConnectionString))
            {
                platform.Open();
                platform.Execute($"CREATE DATABASE \"{domain}\"");
                var connectionId = platform.ExecuteScalar<int>("INSERT INTO \"PlatformConnections\" (\"CustomerId\", \"Platform\", \"Domain\", \"Name\", \"ConnectionType\") VALUES (@customer, 0, @domain, 'destination', 1) RETURNING \"Id\"",
                    new { customer = request.CustomerId, domain });
                platform.Execute("INSERT INTO \"ProjectConnections\" (\"ProjectId\", \"DestinationConnectionId\", \"CreatedBy\") VALUES (@project, @connectionId, @user)",
                    new { project = request.ProjectId, connectionId, user = request.UserId });
            }
            var domainDatabase = new Npgsql.NpgsqlConnectionStringBuilder(database.ConnectionString) { Database = domain.ToLower() }.ConnectionString;
            using (var cache = new Npgsql.NpgsqlConnection(domainDatabase))
            {
                cache.Open();
                cache.Execute("CREATE TABLE \"CachedGoogleToken\" (\"Id\" text PRIMARY KEY, \"Token\" text); INSERT INTO \"CachedGoogleToken\" VALUES ('admin@source.test', 'token')");
            }

            using (var service = await MigrationServiceTests.RunningService.Start(database))
            {
                var result = Tools(database).ClearCacheGoogleToken(new DomainToolsRequest { ProjectId = request.ProjectId, CustomerId = request.CustomerId, UserId = request.UserId });

                Assert.True(result.Status?.Success == true, result.Status?.Message + "\n" + service.Log());
            }
            using (var cache = new Npgsql.NpgsqlConnection(domainDatabase))
            {
                Assert.Equal(0L, cache.ExecuteScalar<long>("SELECT count(*) FROM \"CachedGoogleToken\""));
            }
        }

        /// <summary>
        /// M6 import migration items: the users of the configuration's Google Workspace source (the
        /// stand-in accounts of GoogleWorkerTests, kept in the folder GOOGLE_STANDIN_ROOT names) are
        /// read on the service in the background and become the configuration's migration items;
        /// the client polls the import's state until it ends.
        /// </summary>
        [Fact]
        public async Task RunImportMigrationItems_StoresTheUsersOfTheSourceAsMigrationItems()
        {
            var folder = Path.Combine(Path.GetTempPath(), "tools-m6-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var source = GoogleWorkerTests.GoogleSource(folder, "ann@source.test");
                var database = StatsProcessorTests.NewMainDatabase();
                using (var service = await MigrationServiceTests.RunningService.Start(database, new Dictionary<string, string> { ["GOOGLE_STANDIN_ROOT"] = LocalStandInSettings.Root }))
                {
                    // An S3 target gives the configuration its import domain.
                    source.MigrationPlatformImport = MigrationPlatformImport.AmazonStorage;
                    source.AmazonStorageDomainNameImport = "target.test";
                    var items = await ImportMigrationItems(database, source, service);
                    Assert.True(items.Contains("ann@source.test") && items.Contains("admin@source.test"), string.Join(", ", items) + "\n" + service.Log());
                }
            }
            finally
            {
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }

        /// <summary>
        /// Stores the configuration as the portal does and runs the service's import of its migration
        /// items, polling until it ends; returns the stored items' export names (also used by the S3
        /// source test).
        /// </summary>
        internal static async Task<List<string>> ImportMigrationItems(PostgreConnectionFactory database, Configuration source, MigrationServiceTests.RunningService service)
        {
            var stored = StoreConfiguration(database, source);
            var request = new ImportMigrationItemsFromSourceRequest
            {
                ConfigurationId = stored.ConfigurationId, ProjectId = stored.ProjectId, CustomerId = stored.CustomerId, UserId = stored.UserId,
                ApplicationName = stored.ApplicationName, Overwrite = true
            };
            var tools = Tools(database);

            var started = tools.RunImportMigrationItems(request);
            Assert.True(started.Status?.Success == true, started.Status?.Message + "\n" + service.Log());
            var state = started.Value;
            for (var i = 0; i < 60 && state == ImportMigrationItemsState.RunningState; i++)
            {
                await Task.Delay(1000);
                state = tools.CheckImportMigrationState(request.ConfigurationId.ToString()).Value;
            }

            Assert.True(state == ImportMigrationItemsState.CompletedState, state + "\n" + service.Log());
            return new MigrationItemRepositoryPostgre(database, Retry()).GetByConfigurationId(request.ConfigurationId).Select(item => item.ExportName).ToList();
        }
    }
}
