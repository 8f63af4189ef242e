/*
 * Creates a blob container provider from the configuration, an export flag and blob request
 * options.
 */
using mireza.Migration.Core;
using Microsoft.Azure.Storage.Blob;

namespace mireza.Migration.Azure
{
    public interface IAzureStorageBlobContainerProviderFactory
    {
        IAzureStorageBlobContainerProvider GetStorageBlobContainerProvider(Configuration configuration, bool isExport, BlobRequestOptions containerBlobCreateRequestOptions);
    }
}
