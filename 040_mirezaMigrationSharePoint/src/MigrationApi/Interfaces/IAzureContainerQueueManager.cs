/*
 * Declares the storage side of a migration run: creating, refreshing and deleting blob containers
 * for the current site, uploading objects and files with an encryption key, downloading log files,
 * and creating queues, referencing them by URI and monitoring them. It works only through the
 * container, blob and queue wrapper interfaces, not raw storage types, except for the message type
 * passed to DeleteMessage.
 */
using Microsoft.Azure.Storage.Queue;
using mireza.Migration.SharePoint.MigrationApi.Models;
using System;
using System.Collections.Generic;
using System.Threading;

namespace mireza.Migration.SharePoint.MigrationApi.Interfaces
{
    public interface IAzureContainerQueueManager
    {
        /// <summary>
        /// Nullable and writable from outside, so an expiry time may be unset.
        /// </summary>
        DateTime? QueueExpiryDateTime { get; set; }
        bool ShouldRenewCreateQueue();
        void DeleteContainers();
        void SetCurrentSite(string siteUrl);
        ProvisionedMigrationContainersInfo CreateRefreshContainers();
        /// <summary>
        /// The callback receives message strings in lists, the token stops the monitoring, and the
        /// queue wrapper names the queue to read.
        /// </summary>
        void CreateMonitorMigrationQueue(Action<List<string>> messages, CancellationToken cancellationToken, ICloudQueueWrapper cloudQueueWrapper);
        /// <summary>
        /// Returns a string; destinationContentHash and testFilePath are optional and default to
        /// null.
        /// </summary>
        string UploadObject(ICloudBlobItem cloudBlobItem, System.IO.Stream content, string encryptionKey, string documentId, string destinationContentHash = null, string testFilePath = null);
        void UploadFile(ICloudBlobItem cloudBlobItem, Core.Interfaces.DisposableStreamGetter streamGetter, string encryptionKey, Core.InternalDocument document, string testFilePath = null);
        string GetCurrentQueueUri();
        string DownloadLogFile(ICloudContainerWrapper cloudBlobContainer, string encryptionKey, bool deleteCloudBlockBlob, string blobName);
        ICloudQueueWrapper CreateCloudQueue();
        ICloudQueueWrapper GetQueueReference(Uri queueUri);
        void DeleteMessage(Uri queueUri, CloudQueueMessage message);
        bool DeleteContainer(ICloudContainerWrapper cloudContainerWrapper);

    }
}
