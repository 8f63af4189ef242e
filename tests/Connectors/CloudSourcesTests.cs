using System.Text.RegularExpressions;
using MelveVia.Grpc.Common.Models.Enums;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Auth;
using Microsoft.Azure.Storage.Blob;
using mireza.Migration.Core;
using Tests.Core;
using Tests.Programs;

namespace Tests.Connectors
{
    /// <summary>
    /// Jobs W2 (the Amazon S3 source, 069) and W3 (the Azure Storage target, 070) through the worker
    /// program (mireza.MigrationWorker.exe: RunExport -> AmazonStorageUserExporter -> the Azure import
    /// monitor): the mail that job W1 (tests/Core/WorkerTests.cs) wrote into the S3 target is read back
    /// from that bucket as a source and migrated into an Azure container, on the hosts that .ci/run
    /// starts (s3rver: AMAZON_STORAGE_SERVICE_URL, Azurite: AZURE_STORAGE_BLOB_ENDPOINT). The user is a
    /// mailbox, which the licence rule does not count. The second test reads that container back as a source
    /// (W2 Azure Storage, 070) into a new S3 bucket.
    /// </summary>
    public class CloudSourcesTests
    {
        // Azurite's published development account.
        internal const string AzuriteAccount = "devstoreaccount1";
        internal const string AzuriteKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";
        internal static readonly string AzureEndpoint = Environment.GetEnvironmentVariable("AZURE_STORAGE_BLOB_ENDPOINT") ?? "http://127.0.0.1:10000/" + AzuriteAccount;

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "cloud-w2-" + Guid.NewGuid().ToString("N"));
        private readonly string _container = "cloud-w2-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>The text of every blob the target container holds.</summary>
        internal static string ContainerText(string containerName)
        {
            var account = new CloudStorageAccount(new StorageCredentials(AzuriteAccount, AzuriteKey), new Uri(AzureEndpoint), null, null, null);
            var container = account.CreateCloudBlobClient().GetContainerReference(containerName);
            return string.Join("\n", container.ListBlobs(useFlatBlobListing: true).OfType<CloudBlockBlob>().Select(b => b.DownloadText()));
        }

        /// <summary>
        /// Adds one mailbox user (export name -> import name) to the configuration, saves it as the file in the folder and
        /// runs the worker on that user, which must succeed (also used by the Exchange and Google Cloud Storage worker tests);
        /// <paramref name="user"/> sets what a test needs besides.
        /// </summary>
        internal static void RunWorker(Configuration configuration, string exportName, string importName, string folder, string fileName,
            Dictionary<string, string> environment, Action<UserConfiguration> user = null, ResultStatus expected = ResultStatus.Success)
        {
            var userConfiguration = new UserConfiguration(configuration)
            {
                ObjectType = UserType.Mailbox,
                ExportName = exportName,
                ImportName = importName,
                ProcessUser = true,
                ProcessMail = true,
            };
            user?.Invoke(userConfiguration);
            configuration.UserConfigurations.Add(userConfiguration);
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, fileName);
            configuration.Save(file);

            var run = ProgramProcess.Run(ProgramProcess.Find("Worker", "mireza.MigrationWorker.exe"), $"\"/File:{file}\" \"/Name:{importName}\"", environment, 600000);
            Assert.True((int)expected == run.ExitCode, $"exit code {run.ExitCode}: {run.Output}");
        }

        [Fact]
        public void Worker_MigratesMailFromTheS3SourceIntoTheAzureTarget()
        {
            // W1 fills an S3 bucket with the mailbox's mail, as the S3 import monitor stores it.
            var w1 = new WorkerTests();
            w1.Worker_MigratesOneImapUserIntoTheS3Target();
            var subjects = Regex.Matches(WorkerTests.TargetBucket(w1._bucket), @"W1 [0-9a-f]{32}").Cast<Match>().Select(m => m.Value).Distinct().ToList();
            Assert.NotEmpty(subjects);

            // The S3 source reads W1's user; the Azure target gets another name, so that the two runs keep
            // their item records (kept per import name on this machine) apart.
            const string user = "mailbox-w1@target.test", importName = "mailbox-w2@azure.test";
            var configuration = new Configuration
            {
                ConfigurationName = "cloud-w2",
                ApplicationName = _container, // the run's own data folder (results, history, caches), as W1 keeps its own
                MigrationPlatform = MigrationPlatformExport.AmazonStorage,
                MigrationPlatformImport = MigrationPlatformImport.AzureStorage,
                AmazonStorageAccessKeyExport = WorkerTests.S3Key,
                AmazonStorageSecretKeyExport = WorkerTests.S3Key,
                AmazonStorageBucketRegionExport = "eu-west-1",
                AmazonStorageBucketNameExport = w1._bucket,
                AmazonStorageDomainNameExport = "target.test",
                AmazonStorageExportPageSize = 100,
                AzureStorageAccountNameImport = AzuriteAccount,
                AzureStorageAccountKeyImport = AzuriteKey,
                AzureStorageContainerNameImport = _container,
                AzureStorageDomainNameImport = "azure.test",
                AzureStorageExportPageSize = 100,
                EmailFromDate = new DateTime(2000, 1, 1),
                EmailToDate = DateTime.UtcNow.AddDays(1),
            };
            RunWorker(configuration, user, importName, _folder, "cloud-w2.xml", new Dictionary<string, string>
            {
                ["AMAZON_STORAGE_SERVICE_URL"] = WorkerTests.S3Url,
                ["AZURE_STORAGE_BLOB_ENDPOINT"] = AzureEndpoint,
            });
            var migrated = ContainerText(_container);
            Assert.All(subjects, subject => Assert.Contains(subject, migrated));
        }

        /// <summary>
        /// W2 Azure Storage (070) as the source: the mailbox that the test above stored in its Azure container
        /// is read back by AzureStorageUserExporter and migrated into a new S3 bucket.
        /// </summary>
        [Fact]
        public void Worker_MigratesMailFromTheAzureSourceIntoTheS3Target()
        {
            var w2 = new CloudSourcesTests();
            w2.Worker_MigratesMailFromTheS3SourceIntoTheAzureTarget();
            var subjects = Regex.Matches(ContainerText(w2._container), @"W1 [0-9a-f]{32}").Cast<Match>().Select(m => m.Value).Distinct().ToList();
            Assert.NotEmpty(subjects);

            const string user = "mailbox-w2@azure.test", importName = "mailbox-w2-back@target.test";
            var configuration = new Configuration
            {
                ConfigurationName = "cloud-w2-azure",
                ApplicationName = _container,
                MigrationPlatform = MigrationPlatformExport.AzureStorage,
                MigrationPlatformImport = MigrationPlatformImport.AmazonStorage,
                AzureStorageAccountNameExport = AzuriteAccount,
                AzureStorageAccountKeyExport = AzuriteKey,
                AzureStorageContainerNameExport = w2._container,
                AzureStorageDomainNameExport = "azure.test",
                AzureStorageExportPageSize = 100,
                AmazonStorageAccessKeyImport = WorkerTests.S3Key,
                AmazonStorageSecretKeyImport = WorkerTests.S3Key,
                AmazonStorageBucketRegionImport = "eu-west-1",
                AmazonStorageBucketNameImport = _container, // a new bucket, named like this run's container
                AmazonStorageDomainNameImport = "target.test",
                EmailFromDate = new DateTime(2000, 1, 1),
                EmailToDate = DateTime.UtcNow.AddDays(1),
            };
            RunWorker(configuration, user, importName, _folder, "cloud-w2-azure.xml", new Dictionary<string, string>
            {
                ["AMAZON_STORAGE_SERVICE_URL"] = WorkerTests.S3Url,
                ["AZURE_STORAGE_BLOB_ENDPOINT"] = AzureEndpoint,
            });
            var migrated = WorkerTests.TargetBucket(_container);
            Assert.All(subjects, subject => Assert.Contains(subject, migrated));
        }
    }
}
