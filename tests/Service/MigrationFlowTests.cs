using System.Security;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using MelveVia.Grpc.Clients;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Common.Models;
using mireza.Migration.Core.StorageLocationManager;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.DbManager.Postgre;
using PoweredBy.DataAccess.PostgreRepositories;
using PoweredBy.MasterService.Utils;
using PoweredBy.Domain.ConfigurationManagment;
using Tests.Data;
using Tests.Programs;

namespace Tests.Service
{
    public class MigrationFlowTests
    {
        private static readonly int Port = int.Parse(Environment.GetEnvironmentVariable("IMAP_TEST_PORT") ?? "10143");
        private static readonly string User = Environment.GetEnvironmentVariable("IMAP_TEST_USER") ?? "conn-user";
        private static readonly string Password = Environment.GetEnvironmentVariable("IMAP_TEST_PASSWORD") ?? "conn-secret";
        private static readonly string S3Url = Environment.GetEnvironmentVariable("AMAZON_STORAGE_SERVICE_URL") ?? "http://127.0.0.1:4568";

        /// <summary>The keys of every object the target bucket holds.</summary>
        private static string TargetKeys(string bucket)
        {
            var config = new AmazonS3Config { ServiceURL = S3Url, ForcePathStyle = true, AuthenticationRegion = "eu-west-1" };
            using (var s3 = new AmazonS3Client(new BasicAWSCredentials("S3RVER", "S3RVER"), config))
            {
                return string.Join("\n", s3.ListObjectsV2Async(new ListObjectsV2Request { BucketName = bucket }).GetAwaiter().GetResult().S3Objects.Select(o => o.Key));
            }
        }

        private static RetryExecuterBase Retry() => new RetryExecuterBase(new RetryExecuterManualConfiguration(0, 100, 1000));

        /// <summary>
        /// Starts the service with the worker folder in its registry (FileCrawlerPath; Mono keeps
        /// the registry under MONO_REGISTRY_PATH).
        /// </summary>
        private static Task<MigrationServiceTests.RunningService> StartService(PostgreConnectionFactory database)
        {
            var registry = RegistryOfProgramFolders(("FileCrawlerPath", "Worker", "mireza.MigrationWorker.exe"));
            var environment = new Dictionary<string, string> { ["MONO_REGISTRY_PATH"] = registry, ["AMAZON_STORAGE_SERVICE_URL"] = S3Url };
            return MigrationServiceTests.RunningService.Start(database, environment);
        }

        /// <summary>
        /// A new Mono registry folder (for MONO_REGISTRY_PATH) whose HKLM\SOFTWARE\CloudMigrationAssessment
        /// holds each setting as the folder of the given project's program.
        /// </summary>
        internal static string RegistryOfProgramFolders(params (string Setting, string Project, string Exe)[] settings)
        {
            var registry = Path.Combine(Path.GetTempPath(), "svc-reg-" + Guid.NewGuid().ToString("N").Substring(0, 12));
            var key = Path.Combine(registry, "LocalMachine", "software", "cloudmigrationassessment");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"), "<values>" + string.Concat(settings.Select(s =>
                $"<value name=\"{s.Setting}\" type=\"string\">{SecurityElement.Escape(Path.GetDirectoryName(ProgramProcess.Find(s.Project, s.Exe)))}</value>")) + "</values>");
            return registry;
        }

        /// <summary>
        /// A migration of the IMAP user (on the given port) into the Amazon S3 target, one user per
        /// import name, stored the way the portal stores it (the start data in the migration
        /// process table, the migration's database on the platform's server) and queued on the
        /// primary through the gRPC client.
        /// </summary>
        private static async Task<IPrimaryMigrationServiceClient> Queue(PostgreConnectionFactory database, Configuration configuration, int imapPort, params string[] importNames)
        {
            var id = Guid.Parse(configuration.ApplicationName);
            configuration.ConfigurationName = "service-m2";
            configuration.MigrationPlatform = MigrationPlatformExport.Imap;
            configuration.MigrationPlatformImport = MigrationPlatformImport.AmazonStorage;
            configuration.ImapServerAddress = "127.0.0.1";
            configuration.ImapServerPort = imapPort;
            configuration.ImapSSL = false;
            configuration.ImapAuthentication = ImapAuthentication.UserCredentials;
            configuration.ImapTestName = User;
            configuration.ImapTestPassword = Password;
            configuration.AmazonStorageAccessKeyImport = "S3RVER";
            configuration.AmazonStorageSecretKeyImport = "S3RVER";
            configuration.AmazonStorageBucketRegionImport = "eu-west-1";
            configuration.AmazonStorageBucketNameImport = "service-m2-" + id.ToString("N").Substring(0, 8);
            configuration.AmazonStorageDomainNameImport = "d" + id.ToString("N").Substring(0, 8) + ".test"; // the import domain (its databases) of this run only
            configuration.EmailFromDate = new DateTime(2000, 1, 1);
            configuration.EmailToDate = DateTime.UtcNow.AddDays(1);
            foreach (var importName in importNames)
            {
                configuration.UserConfigurations.Add(new UserConfiguration(configuration)
                {
                    ObjectType = UserType.Mailbox, ExportName = User, ImportName = importName, Password = Password,
                    ProcessUser = true, ProcessMail = true,
                });
            }

            var data = new StartMigrationData
            {
                CustomerId = Guid.NewGuid(), ProjectId = Guid.NewGuid(), UserId = Guid.NewGuid(), UserName = "service-m2",
                ApplicationName = id.ToString(), RootId = id.ToString(), ConfigurationName = configuration.ConfigurationName,
                SerializedConfigurationData = ConfigurationUtils.SerializeConfiguration(configuration, id),
                SerializedFilesData = "{}", // no project files (the portal sends its dictionary of them)
            };
            new MigrationProcessInternalRepositoryPostgre(database, Retry()).Insert(id.ToString(), ConfigurationPreprocessor.TransformIn(data, id.ToString()));
            CreateMigrationDatabases(database, data, id);

            var primary = new GrpcClientsFactory(new MasterRegistryRepositoryPostgre(database, Retry())).BuildPrimaryMigrationServiceClient();
            Assert.True(await primary.Start(new StartMigrationRequest { MigrationId = id.ToString() }));
            return primary;
        }

        /// <summary>
        /// M2/M3: a migration of two users (the IMAP source into the Amazon S3 target, as the
        /// worker test runs it) queued on the primary; the primary's balancer hands each user to
        /// the secondary, which starts the worker program from the folder its setting names, and
        /// both users end completed in the database.
        /// </summary>
        [Fact]
        public async Task QueuedMigrationRunsTheWorkerForEachUserOnTheSecondary()
        {
            var database = StatsProcessorTests.NewMainDatabase();
            using (var service = await StartService(database))
            {
                var configuration = new Configuration { ApplicationName = Guid.NewGuid().ToString() };
                var primary = await Queue(database, configuration, Port, "m2-a@target.test", "m2-b@target.test");

                // The balancer completes the migration once no item is queued or held by a secondary.
                var state = MigrationProcessState.Idle;
                for (var i = 0; i < 180 && state != MigrationProcessState.Completed; i++)
                {
                    await Task.Delay(2000);
                    state = await primary.GetMigrationProcessState(configuration.ApplicationName);
                }
                Assert.True(state == MigrationProcessState.Completed, service.Log());
                // Each user's worker wrote its objects under the user's name (BuildUserObjectName).
                var keys = TargetKeys(configuration.AmazonStorageBucketNameImport);
                Assert.All(configuration.UserConfigurations, u => Assert.Contains(u.ImportName.Split('@')[0], keys));
                // ... and ended its user completed; the secondary's last synchronisation of the user
                // carried that into the migration's database, as the portal reads it.
                var statistics = new StatisticMigrationRepositoryPostgre(database, Retry());
                var users = statistics.GetBaseMigrationItemsStatistics(configuration.ApplicationName);
                for (var i = 0; i < 15 && users.Completed < 2; i++)
                {
                    await Task.Delay(1000);
                    users = statistics.GetBaseMigrationItemsStatistics(configuration.ApplicationName);
                }
                Assert.True(users.Total == 2 && users.Completed == 2, string.Join("\n", configuration.UserConfigurations.Select(u => u.ImportName + ": "
                    + statistics.GetMigrationItemState(configuration.ApplicationName, u.ImportName) + ", " + statistics.GetMigrationItemStatus(configuration.ApplicationName, u.ImportName))) + "\n" + service.Log());
            }
        }

        /// <summary>The ids of the running processes whose command line holds the text.</summary>
        /// <summary>
        /// The portal has the primary create the migration's databases when it saves the
        /// configuration: PrimaryMigrationService.CreateDatabase reads the saved configuration
        /// and runs MigrationDatabaseHelper.CreateDatabase (the migration's database and its
        /// tables, the import domain's databases) on the platform's PostgreSQL server. Returns the
        /// saved configuration (also used by the reports test).
        /// </summary>
        internal static Configuration CreateMigrationDatabases(PostgreConnectionFactory database, StartMigrationData data, Guid id)
        {
            var saved = ConfigurationUtils.DeserializeConfiguration(data.SerializedConfigurationData, id.ToString(), false);
            saved.ApplicationName = id.ToString();
            saved.SqlConnectionString = database.ConnectionString;
            saved.DatabaseProvider = database.DatabaseProvider;
            saved.MultiServerMigration = true;
            saved.UseHybridDb = true;
            MigrationDatabaseHelper.CreateDatabase(new StorageLocationManager(), new DomainStatisticsSqlDbManagerPostgre(database),
                new DomainSqlDbManagerPostgre(database), new ConfigurationDbManagerPostgre(database), saved, data.CustomerId, false);
            return saved;
        }

        private static List<string> ProcessesWith(string text) =>
            Directory.GetDirectories("/proc").Where(d => Path.GetFileName(d).All(char.IsDigit)).Where(d =>
            {
                try { return File.ReadAllText(Path.Combine(d, "cmdline")).Contains(text); }
                catch (IOException) { return false; }
                catch (UnauthorizedAccessException) { return false; }
            }).Select(Path.GetFileName).ToList();

        /// <summary>
        /// M3: stopping an item on the primary (the portal's stop of one user) reaches the
        /// secondary, whose process controller ends that user's worker. The IMAP host here accepts
        /// connections and never answers, so the worker is still running when it is stopped.
        /// </summary>
        [Fact]
        public async Task StoppingAnItemStopsItsWorker()
        {
            var silentImap = new SilentImapHost();
            var database = StatsProcessorTests.NewMainDatabase();
            try
            {
                using (var service = await StartService(database))
                {
                    var importName = "m3-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@target.test";
                    var configuration = new Configuration { ApplicationName = Guid.NewGuid().ToString() };
                    var primary = await Queue(database, configuration, silentImap.Port, importName);

                    var workers = new List<string>();
                    for (var i = 0; i < 90 && workers.Count == 0; i++)
                    {
                        await Task.Delay(1000);
                        workers = ProcessesWith(importName);
                    }
                    Assert.True(workers.Count > 0, service.Log());

                    await primary.StopMigrationItem(new ItemToMigrate { MigrationProcessId = configuration.ApplicationName, Id = importName });
                    for (var i = 0; i < 30 && workers.Any(w => Directory.Exists("/proc/" + w)); i++)
                    {
                        await Task.Delay(1000);
                    }
                    Assert.False(workers.Any(w => Directory.Exists("/proc/" + w)), service.Log());
                }
            }
            finally
            {
                silentImap.Dispose();
            }
        }

        /// <summary>An IMAP host on 127.0.0.1 that accepts connections and never answers, which keeps a
        /// worker running until it is stopped (also used by the reports test).</summary>
        internal sealed class SilentImapHost : IDisposable
        {
            private readonly System.Net.Sockets.TcpListener _listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            private readonly List<System.Net.Sockets.TcpClient> _held = new List<System.Net.Sockets.TcpClient>();

            public SilentImapHost()
            {
                _listener.Start();
                _ = Task.Run(async () => { try { while (true) { var client = await _listener.AcceptTcpClientAsync(); lock (_held) _held.Add(client); } } catch (Exception) { } });
            }

            public int Port => ((System.Net.IPEndPoint)_listener.LocalEndpoint).Port;

            public void Dispose()
            {
                _listener.Stop();
                lock (_held) _held.ForEach(c => c.Close());
            }
        }
    }
}
