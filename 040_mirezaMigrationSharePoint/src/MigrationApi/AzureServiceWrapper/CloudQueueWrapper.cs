/*
 * Wraps one Azure storage queue and passes calls through with the stored options and operation
 * context. It caches the queue's name and URI at construction. It also keeps the approximate
 * message count from the last attribute fetch. Clearing the queue is gated by the storage kind,
 * while other operations go straight to the SDK.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using mireza.Common;
using mireza.Migration.SharePoint.MigrationApi.Interfaces;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Queue;
using NLog;

namespace mireza.Migration.SharePoint.MigrationApi.AzureServiceWrapper
{
    /// <summary>
    /// Represents an Azure Migration API Agent instance that wraps an Azure CloudQueue.
    /// </summary>
    public class CloudQueueWrapper : ICloudQueueWrapper
    {
        private static readonly Logger Log = LogManager.GetLogger(nameof(CloudQueueWrapper));
        private readonly CloudQueue _cloudQueue;
        private readonly OperationContext _operationContext;
        private readonly QueueRequestOptions _queueRequestOptions;
        private readonly SharePointMigrationApiStorage _sharePointMigrationApiStorage;
        /// <summary>
        /// Stays null until FetchAttributes is called, and is only as fresh as the last call.
        /// </summary>
        private int? _approximateMessageCount;
        private readonly string _name;

        private readonly StorageUri _storageUri;

        /// <summary>
        /// Represents an Azure Migration API Agent instance that wraps an Azure CloudQueue.
        /// </summary>
        /// <param name="cloudQueue"></param>
        /// <param name="queueRequestOptions"></param>
        /// <param name="operationContext"></param>
        /// <param name="sharePointMigrationApiStorage">Save guard temp files from being removed/deleted from Azure Storage</param>
        public CloudQueueWrapper(CloudQueue cloudQueue, QueueRequestOptions queueRequestOptions, OperationContext operationContext, SharePointMigrationApiStorage sharePointMigrationApiStorage)
        {
            _cloudQueue = cloudQueue;
            // Name and URI are cached at construction, so the properties never call the service.
            _storageUri = cloudQueue.StorageUri;
            _name = cloudQueue.Name;
            _queueRequestOptions = queueRequestOptions;
            _operationContext = operationContext;
            _sharePointMigrationApiStorage = sharePointMigrationApiStorage;
        }

        public int? ApproximateMessageCount => _approximateMessageCount;
        private void SetApproximateMessageCount(int? approximateMessageCount)
        {
            _approximateMessageCount = approximateMessageCount;
        }

        public string Name => _name;

        public StorageUri StorageUri => _storageUri;

        public void Clear()
        {
            // Only AzureOffice365 queues are emptied. Queues of other kinds, such as those built
            // with None, keep their messages.
            if (_sharePointMigrationApiStorage != SharePointMigrationApiStorage.AzureOffice365)
            {
                Log.Debug("{0} - SkipCheck", nameof(_sharePointMigrationApiStorage));
                return;
            }
            _cloudQueue.Clear(_queueRequestOptions, _operationContext);
        }

        public bool CreateIfNotExists()
        {
            return _cloudQueue.CreateIfNotExists(_queueRequestOptions, _operationContext);
        }

        public Task<bool> CreateIfNotExistsAsync()
        {
            return _cloudQueue.CreateIfNotExistsAsync();
        }

        public bool DeleteIfExists()
        {
            // Unlike Clear, deleting the whole queue is not gated by the storage kind.
            return _cloudQueue.DeleteIfExists(_queueRequestOptions, _operationContext);
        }

        public void DeleteMessage(CloudQueueMessage message)
        {
            // Passes options but no operation context.
            _cloudQueue.DeleteMessage(message,_queueRequestOptions);
        }

        public Task DeleteMessageAsync(CloudQueueMessage cloudQueueMessage)
        {
            return _cloudQueue.DeleteMessageAsync(cloudQueueMessage, _queueRequestOptions, _operationContext);
        }

        public void FetchAttributes()
        {
            // Passes null options, so the service defaults apply instead of the stored queue
            // options. The count is copied once the attributes arrive.
            _cloudQueue.FetchAttributes(null, _operationContext);
            SetApproximateMessageCount(_cloudQueue.ApproximateMessageCount);
        }

        public CloudQueueMessage GetMessage(TimeSpan? visibilityTimeout)
        {
            // A retrieved message stays hidden from other readers for the visibility timeout. Null
            // uses the service default.
            return _cloudQueue.GetMessage(visibilityTimeout, _queueRequestOptions, _operationContext);
        }

        /// <summary>
        /// Maximum 32. If you set value greater than 32 it will only return 32, without throwing exception.
        /// </summary>
        /// <param name="visibilityTimeout"></param>
        /// <returns></returns>
        public IEnumerable<CloudQueueMessage> GetMessages(TimeSpan? visibilityTimeout = null)
        {
            // Always asks for 32 messages, which is the most one queue request returns. Fewer come
            // back when the queue holds fewer.
            return _cloudQueue.GetMessages(32, visibilityTimeout, _queueRequestOptions, _operationContext);
        }
        
        /// <summary>
        /// Maximum 32. If you set value greater than 32 it will only return 32, without throwing exception.
        /// </summary>
        /// <param name="visibilityTimeout"></param>
        /// <returns></returns>
        public Task<IEnumerable<CloudQueueMessage>> GetMessagesAsync(TimeSpan? visibilityTimeout = null)
        {
            // Async form of the same 32-message request.
            return _cloudQueue.GetMessagesAsync(32, visibilityTimeout, _queueRequestOptions, _operationContext);
        }

        public string GetSharedAccessSignature(SharedAccessQueuePolicy sharedAccessQueuePolicy)
        {
            // Returns a shared access signature token for this queue, built from the given policy.
            return _cloudQueue.GetSharedAccessSignature(sharedAccessQueuePolicy);
        }
    }
}
