using System.Text;
using System.Text.RegularExpressions;
using Google.Apis.LocalStandIn;
using Google.Apis.Services;
using Google.Apis.Storage.v1;
using Google.Cloud.Storage.V1;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using MimeKit;
using Tests.Connectors;
using Tests.Core;
using Tests.Programs;

namespace Tests.Google
{
    /// <summary>
    /// W3 Google Cloud Storage (049 GCSImportMonitor -> GoogleCloudStorageService): one IMAP mailbox (the Dovecot
    /// that .ci/run starts) migrated by the worker into a bucket of the Cloud Storage stand-in (stubs/Google.Apis.Services
    /// LocalStorageHandler, kept in the folder GOOGLE_STANDIN_ROOT names) and listed back through Google.Cloud.Storage.V1.
    /// The user is a mailbox, which the licence rule does not count. The second test reads that bucket back as a source
    /// (W2 Google Cloud Storage, 049 GCSUserExporter) into the S3 target (the s3rver that .ci/run starts).
    /// </summary>
    [Collection("Google stand-in")]  // one stand-in folder (LocalStandInSettings.Root) per process at a time
    public class GoogleCloudStorageTargetTests : IDisposable
    {
        private static readonly int Port = int.Parse(Environment.GetEnvironmentVariable("IMAP_TEST_PORT") ?? "10143");
        private static readonly string User = Environment.GetEnvironmentVariable("IMAP_TEST_USER") ?? "conn-user";
        private static readonly string Password = Environment.GetEnvironmentVariable("IMAP_TEST_PASSWORD") ?? "conn-secret";

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "gcs-w3-" + Guid.NewGuid().ToString("N"));
        private readonly string _bucket = "gcs-w3-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public void Dispose()
        {
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        private static StorageClient Storage() => new StorageClientImpl(new StorageService(StandInStorage.Prepare(new BaseClientService.Initializer())));

        /// <summary>The content of every object of a stand-in bucket.</summary>
        private static string BucketText(string bucket)
        {
            var storage = Storage();
            return string.Join("\n", storage.ListObjects(bucket, "").Select(o =>
            {
                using (var content = new MemoryStream())
                {
                    storage.DownloadObject(o, content);
                    return Encoding.UTF8.GetString(content.ToArray());
                }
            }));
        }

        [Fact]
        public void Worker_MigratesAnImapMailboxIntoTheCloudStorageTarget()
        {
            LocalStandInSettings.Root = Path.Combine(_folder, "google");
            Storage().CreateBucket("gcs-w3", _bucket);

            var mailFolder = "GCS-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var subjects = WorkerTests.CreateImapFolder(mailFolder, "GCS", false);

            try
            {
                const string importName = "mailbox-w3@gcs.test";
                var configuration = new Configuration
                {
                    ConfigurationName = "gcs-w3",
                    ApplicationName = _bucket, // the run's own data folder (results, history, caches)
                    MigrationPlatform = MigrationPlatformExport.Imap,
                    MigrationPlatformImport = MigrationPlatformImport.GoogleCloudStorage,
                    ImapServerAddress = "127.0.0.1",
                    ImapServerPort = Port,
                    ImapSSL = false,
                    ImapServerConnectTimeout = 10,
                    ImapTestName = User,
                    ImapTestPassword = Password,
                    ImapAutoMessageIds = true,
                    GoogleCloudStorageBucketNameImport = _bucket,
                    GoogleCloudStorageDomainNameImport = "gcs.test",
                    GoogleCloudStorageServiceAccountEmailImport = "migrator@target.iam.test",
                    EmailToDate = DateTime.UtcNow.AddDays(1),
                };
                CloudSourcesTests.RunWorker(configuration, User, importName, _folder, "gcs-w3.xml",
                    new Dictionary<string, string> { ["GOOGLE_STANDIN_ROOT"] = LocalStandInSettings.Root }, user => user.Password = Password);
                var target = BucketText(_bucket);
                Assert.All(subjects, subject => Assert.Contains(subject, target));
            }
            finally
            {
                WorkerTests.DeleteImapFolder(mailFolder);
            }
        }

        [Fact]
        public void Worker_MigratesMailFromTheCloudStorageSourceIntoTheS3Target()
        {
            var w3 = new GoogleCloudStorageTargetTests();
            try
            {
                w3.Worker_MigratesAnImapMailboxIntoTheCloudStorageTarget();
                var subjects = Regex.Matches(BucketText(w3._bucket), @"GCS [0-9a-f]{32}").Cast<Match>().Select(m => m.Value).Distinct().ToList();
                Assert.NotEmpty(subjects);

                const string importName = "mailbox-w3-back@target.test";
                var configuration = new Configuration
                {
                    ConfigurationName = "gcs-w2",
                    ApplicationName = _bucket,
                    MigrationPlatform = MigrationPlatformExport.GoogleCloudStorage,
                    MigrationPlatformImport = MigrationPlatformImport.AmazonStorage,
                    GoogleCloudStorageBucketNameExport = w3._bucket,
                    GoogleCloudStorageDomainNameExport = "gcs.test",
                    GoogleCloudStorageServiceAccountEmailExport = "migrator@target.iam.test",
                    GoogleCloudStorageExportPageSize = 100,
                    AmazonStorageAccessKeyImport = WorkerTests.S3Key,
                    AmazonStorageSecretKeyImport = WorkerTests.S3Key,
                    AmazonStorageBucketRegionImport = "eu-west-1",
                    AmazonStorageBucketNameImport = _bucket, // a new S3 bucket, named like this run
                    AmazonStorageDomainNameImport = "target.test",
                    EmailFromDate = new DateTime(2000, 1, 1),
                    EmailToDate = DateTime.UtcNow.AddDays(1),
                };
                CloudSourcesTests.RunWorker(configuration, "mailbox-w3@gcs.test", importName, _folder, "gcs-w2.xml",
                    new Dictionary<string, string> { ["GOOGLE_STANDIN_ROOT"] = LocalStandInSettings.Root, ["AMAZON_STORAGE_SERVICE_URL"] = WorkerTests.S3Url });
                var target = WorkerTests.TargetBucket(_bucket);
                Assert.All(subjects, subject => Assert.Contains(subject, target));
            }
            finally
            {
                w3.Dispose();
            }
        }
    }
}
