/*
 * Hands out a new AzureStorageBlobContainerProvider on each call, so export and import settings
 * come from whichever configuration and flag are passed in.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using Microsoft.Azure.Storage.Blob;

namespace mireza.Migration.Azure
{
    public class AzureStorageBlobContainerProviderFactory : IAzureStorageBlobContainerProviderFactory
    {
        public IAzureStorageBlobContainerProvider GetStorageBlobContainerProvider(Configuration configuration, bool isExport, BlobRequestOptions containerBlobCreateRequestOptions)
        {
            return new AzureStorageBlobContainerProvider(configuration, isExport, containerBlobCreateRequestOptions);
        }
    }
}
