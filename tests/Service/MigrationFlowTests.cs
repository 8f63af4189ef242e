using System.Security;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using MelveVia.Grpc.Clients;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Common.Models;
using PoweredBy.DataAccess.PostgreRepositories;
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
        /// M2/M3: a migration of two users (the IMAP source into the Amazon S3 target, as the
        /// worker test runs it) is stored the way the portal stores it (the start data in the
        /// migration process table) and queued on the primary through the gRPC client; the
        /// primary's balancer hands each user to the secondary, which starts the worker program
        /// from the folder its setting names (FileCrawlerPath, read from the registry: Mono keeps
        /// it under MONO_REGISTRY_PATH), and both users end completed in the database.
        /// </summary>
        [Fact]
        public async Task QueuedMigrationRunsTheWorkerForEachUserOnTheSecondary()
        {
            var database = StatsProcessorTests.NewMainDatabase();
            var registry = Path.Combine(Path.GetTempPath(), "svc-reg-" + Guid.NewGuid().ToString("N").Substring(0, 12));
            var key = Path.Combine(registry, "LocalMachine", "software", "cloudmigrationassessment");
            Directory.CreateDirectory(key);
            var workerFolder = Path.GetDirectoryName(ProgramProcess.Find("Worker", "mireza.MigrationWorker.exe"));
            File.WriteAllText(Path.Combine(key, "values.xml"),
                $"<values><value name=\"FileCrawlerPath\" type=\"string\">{SecurityElement.Escape(workerFolder)}</value></values>");

            var environment = new Dictionary<string, string> { ["MONO_REGISTRY_PATH"] = registry, ["AMAZON_STORAGE_SERVICE_URL"] = S3Url };
            using (var service = await MigrationServiceTests.RunningService.Start(database, environment))
            {
                var id = Guid.NewGuid();
                var configuration = new Configuration
                {
                    ConfigurationName = "service-m2",
                    ApplicationName = id.ToString(),
                    MigrationPlatform = MigrationPlatformExport.Imap,
                    MigrationPlatformImport = MigrationPlatformImport.AmazonStorage,
                    ImapServerAddress = "127.0.0.1",
                    ImapServerPort = Port,
                    ImapSSL = false,
                    ImapAuthentication = ImapAuthentication.UserCredentials,
                    ImapTestName = User,
                    ImapTestPassword = Password,
                    AmazonStorageAccessKeyImport = "S3RVER",
                    AmazonStorageSecretKeyImport = "S3RVER",
                    AmazonStorageBucketRegionImport = "eu-west-1",
                    AmazonStorageBucketNameImport = "service-m2-" + id.ToString("N").Substring(0, 8),
                    AmazonStorageDomainNameImport = "target.test",
                    EmailFromDate = new DateTime(2000, 1, 1),
                    EmailToDate = DateTime.UtcNow.AddDays(1),
                };
                foreach (var importName in new[] { "m2-a@target.test", "m2-b@target.test" })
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

                var primary = new GrpcClientsFactory(new MasterRegistryRepositoryPostgre(database, Retry())).BuildPrimaryMigrationServiceClient();
                Assert.True(await primary.Start(new StartMigrationRequest { MigrationId = id.ToString() }), service.Log());

                // The balancer completes the migration once no item is queued or held by a secondary.
                var state = MigrationProcessState.Idle;
                for (var i = 0; i < 180 && state != MigrationProcessState.Completed; i++)
                {
                    await Task.Delay(2000);
                    state = await primary.GetMigrationProcessState(id.ToString());
                }
                Assert.True(state == MigrationProcessState.Completed, service.Log());
                // Each user's worker wrote its objects under the user's name (BuildUserObjectName).
                var keys = TargetKeys(configuration.AmazonStorageBucketNameImport);
                Assert.All(configuration.UserConfigurations, u => Assert.Contains(u.ImportName.Split('@')[0], keys));
            }
        }
    }
}
