using mireza.Common;
using mireza.Migration.SharePoint.MigrationApi.Interfaces;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;
using Microsoft.Azure.Storage.Queue;

namespace mireza.Migration.SharePoint.MigrationApi.AzureServiceWrapper
{
    /// <summary>
    /// Represents an Office 365 Migration API Agent instance that wraps Azure Blob containers and Queues.
    /// </summary>
    public class AzureServiceWrapperO365 : IAzureServiceWrapperO365
    {
        private readonly QueueRequestOptions _queueRequestOptions;
        private readonly OperationContext _operationContext;
        private readonly BlobRequestOptions _blobRequestOptions;

        /// <summary>
        /// Represents an Azure Migration API Agent instance that wraps Azure Blob containers and Queues.
        /// </summary>
        /// <param name="queueRequestOptions"></param>
        /// <param name="operationContext"></param>
        /// <param name="blobRequestOptions"></param>
        public AzureServiceWrapperO365(QueueRequestOptions queueRequestOptions, OperationContext operationContext, BlobRequestOptions blobRequestOptions)
        {
            _queueRequestOptions = queueRequestOptions;
            _operationContext = operationContext;
            _blobRequestOptions = blobRequestOptions;
        }

        /// <summary>
        /// Wraps containers marked None, so DeleteIfExists on them and their blobs never deletes
        /// anything.
        /// </summary>
        public ICloudContainerWrapper CloudBlobContainerWrapper(CloudBlobContainer cloudBlobContainer)
        {
            return new CloudContainerWrapper(cloudBlobContainer, _blobRequestOptions, _operationContext, SharePointMigrationApiStorage.None);
        }

        /// <summary>
        /// Queue marked None, so Clear is skipped; DeleteIfExists on the queue is not guarded.
        /// </summary>
        public ICloudQueueWrapper CloudQueueWrapper(CloudQueue cloudQueue)
        {
            return new CloudQueueWrapper(cloudQueue, _queueRequestOptions, _operationContext, SharePointMigrationApiStorage.None);
        }
    }
}
