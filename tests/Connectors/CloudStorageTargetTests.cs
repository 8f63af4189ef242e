using System.Text;
using Microsoft.Extensions.DependencyInjection;
using mireza.Common.DI;
using mireza.Migration.Amazon;
using mireza.Migration.Azure;
using mireza.Migration.Core;
using mireza.Migration.Core.Storage;

namespace Tests.Connectors
{
    /// <summary>
    /// The storage services behind the Amazon S3 (069) and Azure Storage (070) import monitors,
    /// pointed by their settings at the local hosts that .ci/run starts: an S3-compatible server
    /// (AMAZON_STORAGE_SERVICE_URL) and the Azurite blob emulator (AZURE_STORAGE_BLOB_ENDPOINT).
    /// Items uploaded as the importers upload them can be listed back with their metadata.
    /// </summary>
    public class CloudStorageTargetTests
    {
        // Azurite's published development account.
        private const string AzuriteAccount = "devstoreaccount1";
        private const string AzuriteKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";

        public CloudStorageTargetTests()
        {
            Environment.SetEnvironmentVariable("AMAZON_STORAGE_SERVICE_URL",
                Environment.GetEnvironmentVariable("AMAZON_STORAGE_SERVICE_URL") ?? "http://127.0.0.1:4568");
            Environment.SetEnvironmentVariable("AZURE_STORAGE_BLOB_ENDPOINT",
                Environment.GetEnvironmentVariable("AZURE_STORAGE_BLOB_ENDPOINT") ?? "http://127.0.0.1:10000/" + AzuriteAccount);
            var services = new ServiceCollection()
                .AddSingleton<IAmazonSecretsProvider, AmazonDefaultSecretsProvider>()
                .AddSingleton<IAzureStorageBlobContainerProviderFactory, AzureStorageBlobContainerProviderFactory>();
            DIProvider.Init(null, services.BuildServiceProvider());
        }

        private static void UploadItems(CloudStorageService storage, string prefix, int count)
        {
            for (var i = 1; i <= count; i++)
            {
                var reference = new CloudStorageContentReference
                {
                    ObjectName = $"{prefix}/item{i}.json",
                    ContentType = "application/json",
                    MetaData = new Dictionary<string, string>
                    {
                        { CloudStorageConstants.ORIGINAL_ITEM_ID_METADATA_MARKER, $"source-id {i}/é" }
                    }
                };
                storage.UploadObject(reference, Encoding.UTF8.GetBytes("{\"item\":" + i + "}"));
            }
        }

        private static void AssertListedBack(CloudStorageService storage, string prefix)
        {
            var listed = storage.ListObjects(prefix + "/").ToList();

            Assert.Equal(3, listed.Count);
            Assert.Equal(new[] { "source-id 1/é", "source-id 2/é", "source-id 3/é" },
                listed.Select(o => o.Metadata[CloudStorageConstants.ORIGINAL_ITEM_ID_METADATA_MARKER]).OrderBy(v => v));
            Assert.Equal("{\"item\":2}", Encoding.UTF8.GetString(storage.DownloadObjectBytes(prefix + "/item2.json")));
        }

        [Fact]
        public void AmazonS3Target_ItemsUploadedByTheImporterAreListedBack()
        {
            var configuration = new Configuration
            {
                // the key pair the local S3 server (s3rver) accepts
                AmazonStorageAccessKeyImport = "S3RVER",
                AmazonStorageSecretKeyImport = "S3RVER",
                AmazonStorageBucketRegionImport = "eu-west-1",
                AmazonStorageBucketNameImport = "conn-target-" + Guid.NewGuid().ToString("N").Substring(0, 8),
                AmazonStorageExportPageSize = 100
            };
            // the temp folder that the worker has at hand for file-backed downloads
            Directory.CreateDirectory(configuration.StorageContext.GetTempFolder(configuration.ApplicationName));
            var storage = new AmazonCloudStorageService(configuration, false);
            storage.Init();
            var prefix = "users/" + Guid.NewGuid().ToString("N");

            UploadItems(storage, prefix, 3);

            AssertListedBack(storage, prefix);
        }

        /// <summary>
        /// The connection check that the service's S3 connection tests run: Init creates a missing
        /// bucket and swallows a refusal, so a bucket the server will not create (a name that passes
        /// the code's own rule but has two dots in a row) is reported as not found.
        /// </summary>
        [Fact]
        public void AmazonS3_MissingBucketThatCannotBeCreated_IsReportedAsNotFound()
        {
            var bucket = "conn-missing.." + Guid.NewGuid().ToString("N").Substring(0, 8);
            var configuration = new Configuration
            {
                AmazonStorageAccessKeyExport = "S3RVER",
                AmazonStorageSecretKeyExport = "S3RVER",
                AmazonStorageBucketRegionExport = "eu-west-1",
                AmazonStorageBucketNameExport = bucket,
                AmazonStorageExportPageSize = 100
            };

            var error = Assert.Throws<AmazonException>(() => new AmazonCloudStorageService(configuration, true).CheckStorageConnection());

            Assert.Equal("Bucket " + bucket + " has not been found or does not have access, please check if the bucket exists and the permissions have been assigned.", error.Message);
        }

        [Fact]
        public void AzureStorageTarget_ItemsUploadedByTheImporterAreListedBack()
        {
            var configuration = new Configuration
            {
                AzureStorageAccountNameImport = AzuriteAccount,
                AzureStorageAccountKeyImport = AzuriteKey,
                AzureStorageContainerNameImport = "conn-target-" + Guid.NewGuid().ToString("N").Substring(0, 8),
                AzureStorageExportPageSize = 100
            };
            var storage = new AzureCloudStorageService(configuration, false);
            storage.Init();
            var prefix = "users/" + Guid.NewGuid().ToString("N");

            UploadItems(storage, prefix, 3);

            AssertListedBack(storage, prefix);
        }
    }
}
