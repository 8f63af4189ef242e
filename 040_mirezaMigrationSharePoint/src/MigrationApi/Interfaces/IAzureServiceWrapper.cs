/*
 * Declares two storage entry points: one exposes blob and queue client wrappers, the other wraps
 * raw SDK container and queue objects in this program's wrapper interfaces.
 */
using Microsoft.Azure.Storage.Blob;
using Microsoft.Azure.Storage.Queue;

namespace mireza.Migration.SharePoint.MigrationApi.Interfaces
{
    public interface IAzureServiceWrapper
    {
        ICloudBlobClientWrapper CloudBlobClientWrapper { get; }

        ICloudQueueClientWrapper CloudQueueClientWrapper { get; }
    }

    public interface IAzureServiceWrapperO365
    {
        ICloudContainerWrapper CloudBlobContainerWrapper(CloudBlobContainer cloudBlobContainer);
        ICloudQueueWrapper CloudQueueWrapper(CloudQueue cloudQueue);
    }
}
