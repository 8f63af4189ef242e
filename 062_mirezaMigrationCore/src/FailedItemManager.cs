/*
 * Manages retry records for failed migration items, all gated by the features configuration's
 * FeatureFailureItemsRetryEnabled flag. It builds new FailedItemRetry objects and reads a user's
 * stored ones, filtered by item type and export name, through a per-user database access object.
 * It also removes the user's central failed items that already have a central migration history
 * record. When the flag is off, creation returns null, reading returns an empty list and the
 * cleanup does nothing.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System;
using NLog;
using mireza.Common;
using mireza.Common.Configs;
using mireza.Common.Database;
using MelveVia.Grpc.Common.Models;

namespace mireza.Migration.Core
{
    public class FailedItemManager : IFailedItemManager
    {
        #region Fields

        private readonly IFeaturesConfiguration featuresConfiguration;

        #endregion Fields

        #region Constructors

        public FailedItemManager(IFeaturesConfiguration featuresConfiguration)
        {
            // Required at construction. A null features configuration throws ArgumentNullException
            // here rather than failing later on the flag check.
            this.featuresConfiguration = featuresConfiguration ?? throw new ArgumentNullException(nameof(featuresConfiguration));
        }

        #endregion Constructors

        #region Fields

        private static readonly Logger failedItemLogger = LogManager.GetLogger(nameof(FailedItemManager));

        #endregion Fields

        #region Methods

        /// <summary>
        /// Arguments are validated before the flag is read, so an empty userId or itemId throws
        /// even with retries disabled. The returned object is only built here, not written to the
        /// database.
        /// </summary>
        public FailedItemRetry CreateFailedItemRetry(
            Configuration configuration,
            string userId,
            string itemId,
            MessageType messageType,
            Dictionary<string, string> sourceIds,
            string userExportName)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            ThrowIf.Argument.IsEmpty(itemId, nameof(itemId));
            ThrowIf.Argument.IsNull(sourceIds, nameof(sourceIds));

            // Callers get null, not an object, when retries are off.
            if (!featuresConfiguration.FeatureFailureItemsRetryEnabled) return null;

            return new FailedItemRetry()
            {
                MigrationPlatformExport = configuration.MigrationPlatform,
                SourceIds = sourceIds,
                UserExportName = userExportName,
                MigrationItemType = messageType,
                Id = itemId,
                UserId = userId
            };
        }

        public IEnumerable<FailedItemRetry> GetFailedItems(Configuration configuration, string userId,
                                                                MessageType messageType,
                                                                string userExportName)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            ThrowIf.Argument.IsEmpty(userExportName, nameof(userExportName));

            if (!featuresConfiguration.FeatureFailureItemsRetryEnabled) return new List<FailedItemRetry>();

            IDbAccess itemDes = DbAccessFactory.Create(configuration, typeof(FailedItemRetry), userId);
            // Filters on the item type's enum name as text and on the export name.
            var parameters = new Dictionary<string, object>
            {
                ["MigrationItemType"] = messageType.ToString(),
                [nameof(FailedItemRetry.UserExportName)] = userExportName
            };
            // The sequence is returned as the access object gives it, without being copied into a
            // list here.
            return itemDes.GetObjectsDeferred<FailedItemRetry>(parameters);
        }

        /// <summary>
        /// Unlike the other methods, this one runs its argument checks inside the try. A null
        /// configuration or empty userId is therefore logged as an error instead of thrown.
        /// </summary>
        public void UpdateCentralFailedItems(Configuration configuration, string userId)
        {
            if (!featuresConfiguration.FeatureFailureItemsRetryEnabled) return;

            Stopwatch sw = Stopwatch.StartNew();
            try
            {
                ThrowIf.Argument.IsNull(configuration, nameof(configuration));
                ThrowIf.Argument.IsEmpty(userId, nameof(userId));

                // Delete this user's CentralFailedItems where this user's CM has already migrated the item
                failedItemLogger.Debug("Updating Central Failed Items of type '{0}' for user '{1}'.", nameof(CentralFailedItemRetry), userId);

                IDbAccess centralFailedItemDbAccess = DbAccessFactory.Create(
                                                                    configuration,
                                                                    typeof(CentralFailedItemRetry),
                                                                    userId);

                IEnumerable<CentralFailedItemRetry> currentUserFailedItems =
                    centralFailedItemDbAccess.GetObjectsDeferred<CentralFailedItemRetry>();

                IDbAccess centralMigrationHistoryDbAccess = DbAccessFactory.Create(
                                                                        configuration,
                                                                        typeof(CentralMigrationHistory),
                                                                        userId);

                // A set, so an id listed twice among the failed items is deleted once.
                HashSet<string> itemsToDelete = new HashSet<string>();

                // find all of this user's CentralMigrationFailedItems that have been migrated
                foreach (string itemId in currentUserFailedItems.Select(o => o.Id))
                {
                    // History is looked up by the SHA1 of the item id, not the raw id.
                    CentralMigrationHistory centralHist = new CentralMigrationHistory(configuration, userId, StringUtil.SHA1(itemId));
                    if (centralMigrationHistoryDbAccess.Exists(centralHist))
                    {
                        // Empty ids are not queued for deletion, even if a history record matches.
                        if (!String.IsNullOrEmpty(itemId))
                        {
                            itemsToDelete.Add(itemId);
                        }
                    }
                }

                // Restricts the bulk delete to this user's rows.
                var constraintsCentralfailedItems = new List<DbConstraint>()
                {
                    new DbConstraint()
                    {
                        Name = "UserId",
                        Value = userId
                    }
                };

                // delete these items
                if (!itemsToDelete.Any()) return;
                // Ids are passed with FailedItemHelper.CHUNK_SIZE (1000) as the chunk size.
                centralFailedItemDbAccess.BulkDelete(constraintsCentralfailedItems, itemsToDelete, FailedItemHelper.CHUNK_SIZE);
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed; the caller is not told that the cleanup
                // failed.
                failedItemLogger.Error(ex, "Failed to update the Central Failed Items for user '{0}', type '{1}', due to '{2}'.", userId, nameof(CentralFailedItemRetry), ex.Message);
            }
            finally
            {
                if (sw.IsRunning) sw.Stop();
            }

            // Reached after success or a caught error. When no item needs deleting, the early
            // return skips this log, though the finally block still stops the timer.
            failedItemLogger.Debug("Updated Central Failed Items of type '{0}', duration {1}, for user '{2}'.",
                                  nameof(CentralFailedItemRetry),
                                  sw.Elapsed,
                                  userId);
        }

        #endregion Methods
    }
}
