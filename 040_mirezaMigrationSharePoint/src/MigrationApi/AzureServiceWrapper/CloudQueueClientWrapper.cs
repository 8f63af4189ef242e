/*
 * Wraps a CloudQueueClient and hands out queue wrappers that carry the stored queue options and
 * operation context.
 */
using mireza.Common;
using mireza.Migration.SharePoint.MigrationApi.Interfaces;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Queue;

namespace mireza.Migration.SharePoint.MigrationApi.AzureServiceWrapper
{
    /// <summary>
    /// Represents an Azure Migration API Agent instance that wraps an Azure CloudQueueClient.
    /// </summary>
    public class CloudQueueClientWrapper : ICloudQueueClientWrapper
    {
        private readonly CloudQueueClient _cloudQueueClient;
        private readonly QueueRequestOptions _queueRequestOptions;
        private readonly OperationContext _operationContext;

        /// <param name="cloudQueueClient"></param>
        /// <param name="queueRequestOptions"></param>
        /// <param name="operationContext"></param>
        public CloudQueueClientWrapper(CloudQueueClient cloudQueueClient, QueueRequestOptions queueRequestOptions, OperationContext operationContext)
        {
            _cloudQueueClient = cloudQueueClient;
            _operationContext = operationContext;
            _queueRequestOptions = queueRequestOptions;
        }

        public ICloudQueueWrapper GetQueueReference(string queueName)
        {
            // Queues made here are tagged AzureOffice365, so Clear on them empties the queue
            // instead of just logging.
            return new CloudQueueWrapper(_cloudQueueClient.GetQueueReference(queueName), _queueRequestOptions, _operationContext, SharePointMigrationApiStorage.AzureOffice365);
        }
    }
}
