using MelveVia.Grpc.Clients;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.DataAccess.PostgreRepositories;
using Tests.Core;
using Tests.Data;
using Tests.Service;

namespace Tests.Connectors
{
    /// <summary>
    /// M6 import of migration items from an Amazon S3 source (062 CloudStorageService.GetAllUsers
    /// through 055 MigrationItemsProvider): the users that the S3 target of job W1 wrote into its
    /// bucket (CloudStorageUserImporter: metadata/user/&lt;user&gt;, marked by its user node id) are
    /// read on the started service and become the configuration's migration items.
    /// </summary>
    public class CloudStorageUsersTests
    {
        [Fact]
        public async Task RunImportMigrationItems_ListsTheUserThatTheWorkerWroteIntoTheS3Source()
        {
            var w1 = new WorkerTests();
            w1.Worker_MigratesOneImapUserIntoTheS3Target();

            var database = StatsProcessorTests.NewMainDatabase();
            using (var service = await MigrationServiceTests.RunningService.Start(database, new Dictionary<string, string> { ["AMAZON_STORAGE_SERVICE_URL"] = WorkerTests.S3Url }))
            {
                var source = new Configuration
                {
                    MigrationPlatform = MigrationPlatformExport.AmazonStorage,
                    MigrationPlatformImport = MigrationPlatformImport.AmazonStorage,
                    AmazonStorageAccessKeyExport = WorkerTests.S3Key,
                    AmazonStorageSecretKeyExport = WorkerTests.S3Key,
                    AmazonStorageBucketRegionExport = "eu-west-1",
                    AmazonStorageBucketNameExport = w1._bucket,
                    AmazonStorageDomainNameExport = "target.test",
                    AmazonStorageExportPageSize = 100,
                    AmazonStorageDomainNameImport = "copy.test",
                };
                var items = await ToolsServiceTests.ImportMigrationItems(database, source, service);
                Assert.True(items.SequenceEqual(new[] { "mailbox-w1@target.test" }), string.Join(", ", items) + "\n" + service.Log());
            }
        }
    }
}
