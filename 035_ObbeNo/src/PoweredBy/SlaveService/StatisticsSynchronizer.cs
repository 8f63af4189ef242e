namespace PoweredBy.SlaveService
{
    using mireza.Common;
    using mireza.Migration.Core;
    using mireza.Migration.Core.ParallelMigration;
    using mireza.Migration.Core.TotalStats;
    using MoreLinq.Extensions;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using NLog;
    using PoweredBy.Domain;

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;

    public class StatisticsSynchronizer : IDisposable
    {
        private static readonly Logger Logger = LogManager.GetLogger(nameof(StatisticsSynchronizer));
        private readonly ITotalStatisticsCollector totalStatisticsCollector;
        private readonly Configuration configuration;
        private readonly string slaveId;
        private readonly IDbAccess userStatisticsDbAccess;
        private readonly IDbAccess userStatisticsUpdatesDbAccess;
        private readonly IDbAccess parallelStatisticsDbAccess;
        private readonly IDbAccess parallelStatisticsUpdatesDbAccess;
        private readonly object syncEntitiesForStatisticsLock = new object();
        private readonly object totalStatisticsLock = new object();
        private readonly object sentUserIdsLock = new object();
        private HashSet<string> sentUserIdsForCentralisedStatistics = new HashSet<string>();
        private Dictionary<string, Dictionary<string, object>> statisticsSnapshot = new Dictionary<string, Dictionary<string, object>>();
        private Dictionary<string, Dictionary<string, object>> statisticsSnapshotParallel = new Dictionary<string, Dictionary<string, object>>();

        public StatisticsSynchronizer(ITotalStatisticsCollector totalStatisticsCollector, Configuration configuration, string slaveId)
        {
            this.totalStatisticsCollector = totalStatisticsCollector ?? throw new ArgumentNullException(nameof(totalStatisticsCollector));
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            this.slaveId = slaveId ?? throw new ArgumentNullException(nameof(slaveId));

            this.userStatisticsDbAccess = DbAccessFactory.Create(
                configuration,
                typeof(UserStatistics),
                null,
                true,
                false,
                false);
            this.userStatisticsUpdatesDbAccess = DbAccessFactory.Create(
                configuration,
                typeof(UserStatistics),
                null,
                true,
                true,
                false);
            // Only the update accessors check their schema. The read-only accessors share the same
            // entity types.
            this.userStatisticsUpdatesDbAccess.CheckSchema();

            this.parallelStatisticsDbAccess = DbAccessFactory.Create(
                configuration,
                typeof(ParallelStatistics),
                null,
                true,
                false,
                false);
            this.parallelStatisticsUpdatesDbAccess = DbAccessFactory.Create(
                configuration,
                typeof(ParallelStatistics),
                null,
                true,
                true,
                false);
            this.parallelStatisticsUpdatesDbAccess.CheckSchema();

            // These accessors are created only to check the schema. They are not kept, so Dispose
            // does not remove them from the factory cache.
            DbAccessFactory.Create(
                configuration,
                typeof(ItemResultExport),
                null,
                true,
                true,
                false).CheckSchema();
            DbAccessFactory.Create(
                configuration,
                typeof(ItemResultImport),
                null,
                true,
                true,
                false).CheckSchema();

            DocumentRecordManager.CheckCreateInternalDocumentRecordSchema(configuration);
        }

        public void TryRunSynchronizeUserStatistics()
        {
            try
            {
                this.SynchronizeUserStatistics();
            }
            catch (mireza.Migration.Core.CustomExceptions.SynchronizeException)
            {
                // SynchronizeException is passed on to the caller. Every other failure is only
                // logged, so a periodic caller keeps running.
                throw;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error running SynchronizeUserStatistics: {0}", ex.Message);
            }
        }

        /// <param name="userId">null: the rows in progress (the periodic pass); a user id: that user's
        /// row whatever its state (the final pass after its worker ended).</param>
        public void SynchronizeUserStatistics(string userId = null)
        {
            // Passes do not overlap, because they all share the snapshots and the sent-id set.
            lock (this.syncEntitiesForStatisticsLock)
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                Logger.Trace("SynchronizeUserStatistics starting");

                try
                {
                    List<UserStatistics> userStatisticsList;
                    List<string> userIds;
                    lock (this.sentUserIdsLock)
                    {
                        // Only rows in the InProgress state (as SecondaryMigrationService.SaveUserStatistics
                        // marks the items running on this machine) are picked up on each pass.
                        userStatisticsList = this.userStatisticsDbAccess.GetObjects<UserStatistics>(userId != null
                            ? new Dictionary<string, object> { { nameof(UserStatistics.UserId), userId } }
                            : new Dictionary<string, object>
                            {
                                { nameof(UserStatistics.State), MigrationState.InProgress.ToString() },
                            });
                        userIds = userStatisticsList.Select(s => s.UserId).ToList();
                        // The whole set is replaced under the lock while the list is read, so
                        // IsUserIdBeingSent reports exactly the users whose statistics are about
                        // to be pushed. It is cleared again once the push ends, whether it
                        // succeeded or threw.
                        this.sentUserIdsForCentralisedStatistics = new HashSet<string>(userIds);
                    }

                    if (userStatisticsList.Count > 0)
                    {
                        Logger.Trace("SynchronizeUserStatistics: Sending {0} user statistics for user ids {1}", userStatisticsList.Count, string.Join(",", userIds));

                        // This call catches its own exceptions and only logs them. Item results,
                        // documents, centralised objects and history are still sent for these
                        // users even when the statistics update failed.
                        this.SynchroniseUserStatistics(userStatisticsList);

                        lock (this.sentUserIdsLock)
                        {
                            this.sentUserIdsForCentralisedStatistics.Clear();
                        }

                        ItemResultManager.SendItemResultCache(this.configuration, userIds, false);

                        if (this.configuration.RecordDocumentIds)
                        {
                            DocumentRecordManager.SendDocumentRecords(this.configuration, userIds, false);
                        }

                        CentralisedObjectSynchroniser.SynchroniseData(this.configuration, userIds, false);
                        foreach (var statistic in userStatisticsList)
                        {
                            // caching - send history from storage to the redis cache, so that the cache is loaded, if needed
                            MigrationHistoryServerManager.SendToRedis(this.configuration, statistic.UserId);
                        }
                    }

                    stopwatch.Stop();
                    Logger.Trace("SynchronizeUserStatistics completed in {0} (ms)", stopwatch.ElapsedMilliseconds);
                }
                catch (Exception)
                {
                    lock (this.sentUserIdsLock)
                    {
                        this.sentUserIdsForCentralisedStatistics.Clear();
                    }

                    throw;
                }
            }
        }

        private void SynchroniseUserStatistics(List<UserStatistics> statisticsAsList)
        {
            try
            {
                var userStatisticsUpdates = new Dictionary<string, Dictionary<string, object>>();
                var newStatisticsSnapshot = new Dictionary<string, Dictionary<string, object>>();

                // Compare to snapshot to see which ones need updated
                foreach (var statistics in statisticsAsList)
                {
                    var dict = statistics.AsDictionary();

                    // Populate snapshot dictionary
                    if (!this.statisticsSnapshot.ContainsKey(statistics.UserId))
                    {
                        // If it doesn't exist in the snapshot create the item in the snapshot
                        // and mark it as an update
                        userStatisticsUpdates.Add(statistics.UserId, dict);
                    }
                    else
                    {
                        // Existing user so see what has changed
                        var existingStatistics = this.statisticsSnapshot[statistics.UserId];

                        // Property comparison
                        Dictionary<string, object> updatedStatistics = new Dictionary<string, object>();
                        foreach (var keyValuePair in dict)
                        {
                            // Set the last ping to send this time
                            if (nameof(UserStatistics.LastPingUtc).Equals(keyValuePair.Key) || !StatisticsValueComparer.AreEqual(existingStatistics[keyValuePair.Key], keyValuePair.Value))
                            {
                                updatedStatistics.Add(keyValuePair.Key, dict[keyValuePair.Key]);
                            }
                        }

                        // Update item is > 1 since id would only be different one. No need to have an update with only that difference.
                        if (updatedStatistics.Count > 1)
                        {
                            // If they are different send an update
                            userStatisticsUpdates.Add(statistics.UserId, updatedStatistics);
                        }
                    }

                    newStatisticsSnapshot.Add(statistics.UserId, dict);
                }

                // Every time they are gathered update the snapshot for the next send
                // to ensure anything that is idle or as pinged every collection
                this.statisticsSnapshot = newStatisticsSnapshot;
                if (userStatisticsUpdates.Any())
                {
                    Logger.Trace("SynchroniseUserStatistics: Sending {0} updates for user ids {1}", userStatisticsUpdates.Count(), string.Join(",", userStatisticsUpdates.Select(iur => $"{iur.Key} {iur.Value.Count}")));
                    userStatisticsUpdatesDbAccess.BulkUpdate(userStatisticsUpdates, field: nameof(UserStatistics.UserId));
                }

                // Parallel statistics are read only for users whose own statistics row has
                // MigrateItemsInParallel set. A user that stops running in parallel drops out of
                // the parallel snapshot on this pass, so their rows count as new again if they
                // come back.
                var parallelMigrationUserIds = statisticsAsList
                    .Where(s => s.MigrateItemsInParallel)
                    .Select(s => s.UserId)
                    .ToList();

                // Mirror of the same logic above, but for the parallel statistics for each user.
                var parallelUserStatisticsUpdates = new Dictionary<string, Dictionary<string, object>>();
                var newStatisticsSnapshotParallel = new Dictionary<string, Dictionary<string, object>>();

                foreach (var userId in parallelMigrationUserIds)
                {
                    List<ParallelStatistics> parallelStatistics = parallelStatisticsDbAccess.GetObjects<ParallelStatistics>(new Dictionary<string, object>
                    {
                        { nameof(ParallelStatistics.UserId), userId },
                    });

                    this.SynchroniseUserParallelStatistics(parallelUserStatisticsUpdates, newStatisticsSnapshotParallel, parallelStatistics);
                }

                // Every time they are gathered update the snapshot for the next send to ensure anything that is idle or has pinged every collection
                this.statisticsSnapshotParallel = newStatisticsSnapshotParallel;

                if (parallelUserStatisticsUpdates.Any())
                {
                    // Rows are keyed by statistics.Id in the update dictionary, so the bulk
                    // update matches rows by Id.
                    this.parallelStatisticsUpdatesDbAccess.BulkUpdate(parallelUserStatisticsUpdates, field: nameof(ParallelStatistics.Id));
                }
            }
            catch (Exception ex)
            {
                // Clearing both snapshots after a failure means the next pass finds no prior
                // values and sends every user and every parallel row in full. A partly applied or
                // failed bulk update can then never leave a value that was never sent.
                this.statisticsSnapshot.Clear();
                this.statisticsSnapshotParallel.Clear();
                Logger.Warn("Error update sent for {0} users: {1}", statisticsAsList.Count, ex.Message);
            }
        }

        public void TryRunSynchronizeTotalStatistics()
        {
            try
            {
                this.SynchronizeTotalStatistics();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error running SynchronizeTotalStatistics: {0}", ex.Message);
            }
        }

        public void SynchronizeTotalStatistics()
        {
            // The wait for a running recalculation is capped at 600000 ms, which is ten minutes.
            // If the lock is not free by then, the call returns without recalculating and without
            // logging anything.
            if (Monitor.TryEnter(this.totalStatisticsLock, 600000))
            {
                try
                {
                    Logger.Trace("SynchronizeTotalStatistics starting");
                    this.totalStatisticsCollector.RecalculateStatistics();
                    Logger.Trace("SynchronizeTotalStatistics completed");
                }
                finally
                {
                    Monitor.Exit(this.totalStatisticsLock);
                }
            }
        }

        /// <summary>
        /// The last synchronisation for an item that ended or stopped: its user statistics, then the
        /// totals. Failures are logged, so the caller's clean-up of the item goes on.
        /// </summary>
        public void SynchronizeFinalUserData(string userId)
        {
            Logger.Trace("SynchronizeFinalUserData: {0}", userId);
            try
            {
                // The worker has ended the row (completed, failed, stopped), which the periodic
                // pass no longer reads: this user's row is sent whatever its state.
                this.SynchronizeUserStatistics(userId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error running the final statistics synchronisation of {0}: {1}", userId, ex.Message);
            }

            this.TryRunSynchronizeTotalStatistics();
        }

        private bool IsUserIdBeingSent(string userId)
        {
            lock (this.sentUserIdsLock)
            {
                return this.sentUserIdsForCentralisedStatistics.Contains(userId);
            }
        }

        public void CleanupCacheFiles(string userId)
        {
            Logger.Trace("CleanupCacheFiles: {0}", userId);
            // Each location is cleaned separately for this user. Getting a path or cleaning it can
            // throw, and that skips the locations that come after it.
            CacheCleaner.CleanupNamedCacheFiles(this.configuration.StorageContext.Database.GetDataCacheLocation(this.configuration.ApplicationName, userId), userId, true);
            CacheCleaner.CleanupNamedCacheFiles(this.configuration.StorageContext.Database.GetDataLocation(this.configuration.ApplicationName, userId), userId, true);
            CacheCleaner.CleanupNamedCacheFiles(this.configuration.StorageContext.Database.GetObjectCacheLocation(this.configuration.ApplicationName, userId), userId, true);
            CacheCleaner.CleanupNamedCacheFiles(this.configuration.StorageContext.Database.GetDocumentRecordCacheLocation(this.configuration.ApplicationName, userId, false), userId, true);
            CacheCleaner.CleanupNamedCacheFiles(this.configuration.StorageContext.Database.GetCentralisedObjectCacheLocation(this.configuration.ApplicationName, userId), userId, true);
            CacheCleaner.CleanupNamedCacheFiles(this.configuration.StorageContext.Database.GetItemResultFailureCacheLocation(this.configuration.ApplicationName, userId), userId, true);
            CacheCleaner.CleanupNamedCacheFiles(this.configuration.StorageContext.Database.GetItemResultSuccessCacheLocation(this.configuration.ApplicationName, userId), userId, true);
            CacheCleaner.CleanupNamedCacheFiles(this.configuration.StorageContext.Database.GetHistoryCacheLocation(this.configuration.ApplicationName, userId), userId, true);
        }

        public void Dispose()
        {
            Logger.Trace("StatisticsSynchronizer Disposed");
            // The accessors are only removed from the factory cache. The static snapshots and
            // locks are not touched.
            DbAccessFactory.RemoveFromCache(this.userStatisticsDbAccess);
            DbAccessFactory.RemoveFromCache(this.userStatisticsUpdatesDbAccess);
            DbAccessFactory.RemoveFromCache(this.parallelStatisticsDbAccess);
            DbAccessFactory.RemoveFromCache(this.parallelStatisticsUpdatesDbAccess);
        }

        private void SynchroniseUserParallelStatistics(Dictionary<string, Dictionary<string, object>> parallelUserStatisticsUpdates, Dictionary<string, Dictionary<string, object>> newStatisticsSnapshotParallel, List<ParallelStatistics> parallelStatistics)
        {
            // Compare to snapshot to see which ones need updated
            foreach (var statistics in parallelStatistics)
            {
                var dict = statistics.AsDictionary();

                // Populate snapshot dictionary
                if (!this.statisticsSnapshotParallel.ContainsKey(statistics.Id.ToString()))
                {
                    // If it doesn't exist in the snapshot create the item in the snapshot
                    // and mark it as an update
                    parallelUserStatisticsUpdates[statistics.Id.ToString()] = dict;
                }
                else
                {
                    // Existing user so see what has changed
                    var existingStatistics = this.statisticsSnapshotParallel[statistics.Id.ToString()];

                    // Property comparison
                    Dictionary<string, object> updatedStatistics = new Dictionary<string, object>();
                    dict.ForEach(keyValuePair =>
                    {
                        // Set the last ping to send this time
                        if (nameof(UserStatistics.LastPingUtc).Equals(keyValuePair.Key) || !StatisticsValueComparer.AreEqual(existingStatistics[keyValuePair.Key], keyValuePair.Value))
                        {
                            updatedStatistics.Add(keyValuePair.Key, dict[keyValuePair.Key]);
                        }
                    });

                    // Update item is > 1 since id would only be different one. No need to have an update with only that difference.
                    if (updatedStatistics.Count > 1)
                    {
                        // If they are different send an update
                        parallelUserStatisticsUpdates[statistics.Id.ToString()] = updatedStatistics;
                    }
                }

                newStatisticsSnapshotParallel[statistics.Id.ToString()] = dict;
            }
        }
    }

    /// <summary>
    /// This compares statistic values for change detection. Complex values are compared by their
    /// canonical JSON form.
    /// </summary>
    public static class StatisticsValueComparer
    {
        // Deterministic JSON (no formatting + stable property order)
        private static readonly JsonSerializerSettings CompareJsonSettings = new JsonSerializerSettings
        {
            Formatting = Newtonsoft.Json.Formatting.None,
            NullValueHandling = NullValueHandling.Include
        };

        /// <summary>
        /// Nulls are checked first so that Equals can be called on a. Two nulls count as equal.
        /// </summary>
        public static bool AreEqual(object a, object b)
        {
            // Treat null as equal only if both null
            if (a == null && b != null) return false;
            if (a != null && b == null) return false;
            if (a == null && b == null) return true;

            // Fast path
            if (a.Equals(b))
            {
                return true;
            }

            // If it looks like a complex object, compare using normalized JSON
            if (IsComplex(a) || IsComplex(b))
            {
                try
                {
                    var ja = NormalizedJson(a);
                    var jb = NormalizedJson(b);

                    return string.Equals(ja, jb, StringComparison.Ordinal);
                }
                catch
                {
                    // Fallback: treat as different if serialization fails
                    return false;
                }
            }

            return false;
        }

        private static bool IsComplex(object o)
        {
            if (o == null) return false;

            var t = o.GetType();
            return !(t.IsPrimitive || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(DateTimeOffset) || t == typeof(Guid) || t.IsEnum);
        }

        private static string NormalizedJson(object o)
        {
            // Serialize to JToken with deterministic settings
            JToken token = JToken.FromObject(o, JsonSerializer.CreateDefault(CompareJsonSettings));

            // Recursively sort object properties to make property order irrelevant
            SortJsonTokenRecursively(token);

            // Canonical string with no formatting
            return token.ToString(Newtonsoft.Json.Formatting.None);
        }

        private static void SortJsonTokenRecursively(JToken token)
        {
            switch (token)
            {
                // Properties are detached and added back in ordinal name order, so two objects
                // that differ only in member order give the same string. Array element order is
                // kept, so reordered lists count as changed.
                case JObject jObj:
                    // Collect and sort properties by name (ordinal)
                    var sortedProps = new SortedDictionary<string, JToken>(StringComparer.Ordinal);
                    foreach (var prop in jObj.Properties().ToList())
                    {
                        sortedProps[prop.Name] = prop.Value;
                        prop.Remove(); // remove and re-add in sorted order
                    }

                    foreach (var kvp in sortedProps)
                    {
                        jObj.Add(kvp.Key, kvp.Value);
                    }

                    break;
            }

            // Recursion walks the re-added children, so nested objects are sorted as well.
            foreach (var child in token.Children())
            {
                SortJsonTokenRecursively(child);
            }
        }
    }
}
