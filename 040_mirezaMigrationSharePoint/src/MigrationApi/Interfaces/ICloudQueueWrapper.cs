/*
 * Wraps a storage queue: its name, URI and message count, clearing, creating and deleting the
 * queue, reading and deleting messages in synchronous and asynchronous forms, and signing access
 * with a queue policy.
 */
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Queue;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace mireza.Migration.SharePoint.MigrationApi.Interfaces
{
    public interface ICloudQueueWrapper
    {
        string Name { get; }
        StorageUri StorageUri { get; }
        

        /// <summary>
        /// Nullable, so callers must allow for a missing count.
        /// </summary>
        int? ApproximateMessageCount { get; }
        
        void Clear();

        bool CreateIfNotExists();

        Task<bool> CreateIfNotExistsAsync();

        bool DeleteIfExists();

        void DeleteMessage(CloudQueueMessage message);

        Task DeleteMessageAsync(CloudQueueMessage cloudQueueMessage);

        /// <summary>
        /// The optional TimeSpan defaults to null, as in the async form.
        /// </summary>
        IEnumerable<CloudQueueMessage> GetMessages(TimeSpan? timeSpan = default(TimeSpan?));

        Task<IEnumerable<CloudQueueMessage>> GetMessagesAsync(TimeSpan? timeSpan = default(TimeSpan?));

        string GetSharedAccessSignature(SharedAccessQueuePolicy sharedAccessQueuePolicy);

        /// <summary>
        /// Returns a single message; here the visibility timeout has no default and must be passed.
        /// </summary>
        CloudQueueMessage GetMessage(TimeSpan? visibilityTimeout);

        void FetchAttributes();
    }
}
