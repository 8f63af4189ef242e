/*
 * Gives out a blob container along with an encryption client secret.
 */
using Microsoft.Azure.Storage.Blob;

namespace mireza.Migration.Azure {
    public interface IAzureStorageBlobContainerProvider
    {
        string EncryptionClientSecret { get; }

        CloudBlobContainer CreateContainer();
    }
}
