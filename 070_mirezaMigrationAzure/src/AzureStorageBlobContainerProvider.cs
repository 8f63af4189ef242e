/*
 * Builds the blob container that the Azure storage code reads from or writes to. The constructor
 * chooses the export or import account, key, container and encryption client secret from the
 * configuration once. CreateContainer makes a fresh client on each call and creates the container
 * when it does not yet exist.
 */
using mireza.Migration.Core;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Auth;
using Microsoft.Azure.Storage.Blob;

namespace mireza.Migration.Azure
{
    public class AzureStorageBlobContainerProvider : IAzureStorageBlobContainerProvider
    {
        private readonly string _accountName;
        private readonly string _accountKey;
        private readonly string _containerName;
        private readonly BlobRequestOptions _requestOptions;
        private string _clientSecret;

        public AzureStorageBlobContainerProvider(Configuration configuration, bool isExport, BlobRequestOptions containerBlobCreateRequestOptions)
        {
            _accountName = isExport ? configuration.AzureStorageAccountNameExport : configuration.AzureStorageAccountNameImport;
            _accountKey = isExport ? configuration.AzureStorageAccountKeyExport : configuration.AzureStorageAccountKeyImport;
            _containerName = isExport ? configuration.AzureStorageContainerNameExport : configuration.AzureStorageContainerNameImport;
            _requestOptions = containerBlobCreateRequestOptions;
            // The secret is only stored and exposed through EncryptionClientSecret; this class
            // does not use it itself.
            InitializeEncryptionClientSecret(isExport ? configuration.AzureStorageEncryptionClientSecretExport : configuration.AzureStorageEncryptionClientSecretImport);
        }

        public string EncryptionClientSecret => _clientSecret;

        private void InitializeEncryptionClientSecret(string clientSecret)
        {
            _clientSecret = clientSecret;
        }

        public CloudBlobContainer CreateContainer()
        {
            return CreateCloudBlobClient();
        }

        private CloudBlobContainer CreateCloudBlobClient()
        {
            var credentials = new StorageCredentials(_accountName, _accountKey);
            // A null BlobEndpoint means the account's default endpoints over HTTPS. Otherwise only
            // a blob endpoint is given, and the queue, table and file endpoints stay null.
            var endpoint = AzureStorageEndpoint.BlobEndpoint;
            var cloudBlobClient = (endpoint == null
                ? new CloudStorageAccount(credentials, true)
                : new CloudStorageAccount(credentials, endpoint, null, null, null)).CreateCloudBlobClient();

            var container = cloudBlobClient.GetContainerReference(_containerName);

            // The request options also apply to this create call; an existing container is left as
            // it is.
            container.CreateIfNotExists(_requestOptions);

            return container;
        }
    }
}
