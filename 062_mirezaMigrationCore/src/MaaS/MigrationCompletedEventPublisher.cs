/*
 * Publishes migration events through an injected publisher: one event per migrated item and one
 * when a whole migration finishes. Each event pulls shared attributes from the metadata helper.
 * Each publish runs inside one retry executor that this instance keeps, and the async helper and
 * publisher calls are made synchronously through TaskHelper. Both paths log and rethrow failures.
 * The per-item path also reinitializes the publisher once a failure gets past the retries.
 */
using System;
using NLog;
using mireza.Common;
using mireza.Migration.Core.MaaS.Events;
using mireza.Migration.Core.MaaS.Interfaces;

namespace mireza.Migration.Core.MaaS
{
    public class MigrationCompletedEventPublisher : IMigrationCompletedEventPublisher
    {
        private readonly IMetadataPublisher _metadataPublisher;
        private readonly IMetadataHelper _metadataHelper;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// One executor, configured once, serves both publish paths of this instance.
        /// </summary>
        private readonly RetryExecuterBase _retryExecuter =
            new RetryExecuterBase(new RetryExecuterManualConfiguration(10, 2500, 10000));

        public MigrationCompletedEventPublisher(IMetadataPublisher metadataPublisher, IMetadataHelper metadataHelper)
        {
            this._metadataPublisher = metadataPublisher ?? throw new ArgumentNullException(nameof(metadataPublisher));
            this._metadataHelper = metadataHelper ?? throw new ArgumentNullException(nameof(metadataHelper));
        }

        /// <summary>
        /// Fills item metadata from the configuration and the arguments, then publishes it. Storage
        /// is the enum name from GetDestinationType. If an exception comes out of building or
        /// publishing, the publisher is reinitialized before the exception is rethrown, so the next
        /// call starts from a fresh publisher.
        /// </summary>
        public void MigrationItemCompleted(Configuration configuration, string userId, object item, string importedId, MessageType messageType, UserType sourceUserType)
        {
            try
            {
                var metadata= new Models.ItemMetadata
                {
                    Domain = configuration.ExportDomain,
                    BucketName = configuration.ImportBucket,
                    UserId = userId,
                    SourceUserType = sourceUserType,
                    Data = item,
                    Id = importedId,
                    Storage = GetDestinationType(configuration).ToString(),
                    Type = messageType.ToString()
                };
                PublishMigrationItemCompleted(metadata);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"MigrationItemCompleted failed Reinitializing metadata publisher object.");
                _metadataPublisher.Reinit();
                throw;
            }
        }

        /// <summary>
        /// Only Azure and Amazon imports are told apart. Every other import platform, including
        /// GoogleCloudStorage and Office365, gives StorageTypes.Google.
        /// </summary>
        private StorageTypes GetDestinationType(Configuration o)
        {
            switch (o.MigrationPlatformImport)
            {
                case MigrationPlatformImport.AzureStorage:
                    return StorageTypes.Azure;
                case MigrationPlatformImport.AmazonStorage:
                    return StorageTypes.Amazon;
                default:
                    return StorageTypes.Google;
            }
        }

        /// <summary>
        /// Changes migrationMetadata in place. It copies JobType from the fetched attributes, and
        /// fills Details only when a domain is given; otherwise Details keeps its old value. The
        /// whole sequence sits inside the retry delegate, so each attempt fetches the attributes
        /// and statistics again before publishing.
        /// </summary>
        public void MigrationCompleted(string domain, IMigrationCompletedMetadata migrationMetadata,
            Models.MigrationCompletedTrackingMetadata trackingData = null,
            string defaultPublisher = null)
        {
            _retryExecuter.Execute(() =>
            {
                try
                {
                    var commonData = TaskHelper.ExecuteSyncTask(() => _metadataHelper.GetMetadataAttributesAsync(migrationMetadata.Id, trackingData, defaultPublisher));
                    migrationMetadata.JobType = commonData.JobType;
                    if (!string.IsNullOrEmpty(domain))
                    {
                        migrationMetadata.Details = TaskHelper.ExecuteSyncTask(() => _metadataHelper.GetStatisticsDetailsAsync(domain, migrationMetadata.Id));
                    }
                    else
                    {
                        Logger.Warn($"MigrationCompleted Domain not available ignoring statistics");
                    }

                    TaskHelper.ExecuteSyncTask(() => _metadataPublisher.PublishMigrationCompletedAsync(migrationMetadata, commonData));
                }
                catch (Exception ex)
                {
                    Logger.Warn($"MigrationCompleted failed for", ex.Message);
                    throw;
                }
            }, $"Publish migration completed event for {migrationMetadata.Id}");
        }
        #region private method

        /// <summary>
        /// Unlike the completed path, this gets the common attributes through the synchronous
        /// helper call, which takes no id or tracking data.
        /// </summary>
        private void PublishMigrationItemCompleted(IItemMetadata itemMetadata)
        {
            _retryExecuter.Execute(() =>
            {
                try
                {
                    var commonData = _metadataHelper.GetMetadataAttributes();

                    TaskHelper.ExecuteSyncTask(() => _metadataPublisher.PublishMigrationItemCompletedAsync(itemMetadata, commonData));
                }
                catch (Exception ex)
                {
                    Logger.Warn($"MigrationItemCompleted.PublishMigrationItemCompleted failed for", ex.Message);
                    throw;
                }
            }, $"PublishMigrationItemCompleted.PublishMigrationItemCompleted Item completed event for {itemMetadata.Id}");
        }
        #endregion
    }
}
