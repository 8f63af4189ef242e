/*
 * Builds a blob-client wrapper and a queue-client wrapper once, from the given SDK clients, and
 * exposes both.
 */
using mireza.Migration.SharePoint.MigrationApi.Interfaces;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;
using Microsoft.Azure.Storage.Queue;
using NLog;

namespace mireza.Migration.SharePoint.MigrationApi.AzureServiceWrapper
{
    public class AzureServiceWrapper : IAzureServiceWrapper
    {
        // This class wraps several azure cloud storage services and stores in a single object
        private readonly ICloudBlobClientWrapper _cloudBlobClientWrapper;
        private readonly ICloudQueueClientWrapper _cloudQueueClientWrapper;

        public AzureServiceWrapper(CloudBlobClient cloudBlobClient, CloudQueueClient cloudQueueClient,
            BlobRequestOptions blobRequestOptions, OperationContext operationContext,
            QueueRequestOptions queueRequestOptions)
        {
            // Both wrappers share the same operation context. The containers and queues they hand
            // out are tagged AzureOffice365, so their delete and clear calls take effect.
            _cloudBlobClientWrapper = new CloudBlobClientWrapper(cloudBlobClient, blobRequestOptions, operationContext);
            _cloudQueueClientWrapper = new CloudQueueClientWrapper(cloudQueueClient, queueRequestOptions, operationContext);
        }
        
        public ICloudBlobClientWrapper CloudBlobClientWrapper => _cloudBlobClientWrapper;
        public ICloudQueueClientWrapper CloudQueueClientWrapper => _cloudQueueClientWrapper;
    }
}
