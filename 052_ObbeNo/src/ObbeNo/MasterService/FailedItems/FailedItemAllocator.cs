/*
 * Moves failed-item records for server migrations between their SQL table and a Redis hash in
 * database 3, so they can be staged in Redis and later written back to SQL. A foreground call
 * copies an item's rows from SQL into Redis in 1000-entry chunks and then registers the item in a
 * per-application snapshot. A background loop, every 15 seconds, drains each registered item's
 * hash back into SQL, skipping items whose per-item lock is busy. When a state-change event
 * arrives, the item is dropped from the snapshot, drained while waiting for its lock, and its
 * Redis hash cleared. The snapshot is guarded by the static Lock, and all Redis work shares one
 * lazily created connection.
 */
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models.Events;
using mireza.Common;
using mireza.Common.Configs;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using NLog;
using Pri.LongPath;
using StackExchange.Redis;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PoweredBy.MasterService.FailedItems
{
    public interface IFailedItemAllocator
    {
        Task LoadFailedItemsToRedisAsync(Configuration configuration, string itemId, CancellationTokenSource cancellationToken, SyncDirection syncDirection);

        void MonitorMigrationFailedItems(Configuration configuration, string itemId);
    }

    public class FailedItemAllocator : IFailedItemAllocator
    {
        /// <summary>
        /// Redis database index used for every failed-item hash, both when writing and when reading
        /// back.
        /// </summary>
        private const int FailedItemCacheDatabase = 3;
        /// <summary>
        /// Size of each HashSet batch when writing; the drain loop also reads another batch only
        /// when a read returned exactly this many entries.
        /// </summary>
        private const int RedisMaxChunkSize = 1000;
        private static readonly Logger Log = LogManager.GetLogger(nameof(FailedItemAllocator));
        private static readonly object Lock = new();
        private static readonly object ConcurrencyLock = new();
        /// <summary>
        /// Keyed by application name; each FailedItemState keeps the configuration and the item ids
        /// whose failed items are staged in Redis. Adds, removals and key snapshots happen under
        /// Lock.
        /// </summary>
        private readonly ConcurrentDictionary<string, FailedItemState> _lastForegroundFailedItemSnapshot = new();
        /// <summary>
        /// Supplies one lock object per domain-plus-item key, so the background drain and an
        /// event-driven drain of the same item never run at once.
        /// </summary>
        private readonly StringLocker _objects;
        private readonly IRetryExecuter _retryExecuter;
        private readonly IFeaturesConfiguration _featuresConfig;
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Number of foreground flushes in progress, kept at 20 or below by the wait loop in
        /// LoadFailedItemsToRedisAsync.
        /// </summary>
        private long _numberOfActiveTasks;
        private ConnectionMultiplexer _redisConnection;

        public FailedItemAllocator(IEventsSubscriber eventsSubscriber, IRetryExecuter retryExecuter, IFeaturesConfiguration featuresConfiguration)
        {
            // The subscriber is only checked here and hooked up below; no reference to it is
            // stored.
            ThrowIf.Argument.IsNull(eventsSubscriber, nameof(eventsSubscriber));
            _retryExecuter = retryExecuter ?? throw new ArgumentNullException(nameof(retryExecuter));
            _featuresConfig = featuresConfiguration ?? throw new ArgumentNullException(nameof(featuresConfiguration));
            //get object locker, for migration start and end, same items operation cannot be run concurrently to avoid conflict
            _objects = new StringLocker();
            // With the feature off, no event handler and no background loop exist, and both public
            // entry points return at once.
            if (_featuresConfig.FeatureFailureItemsRetryEnabled)
            {
                eventsSubscriber.StateChanged += EventsSubscriber_StateChanged;
                // The background loop is always started for the Import direction, and the event
                // handler drains with Import as well.
                RunFailedItemFlush(SyncDirection.Import);
            }
        }

        public async Task LoadFailedItemsToRedisAsync(Configuration configuration, string itemId, CancellationTokenSource cancellationToken, SyncDirection syncDirection)
        {
            // Returns without work both when the feature is off and for any migration type other
            // than Server.
            if (!_featuresConfig.FeatureFailureItemsRetryEnabled)
            {
                Log.Trace("FailedItemAllocator is disabled");
                return;
            }
            if (configuration.MigrationType != MigrationType.Server)
            {
                return;
            }

            bool incremented = false;
            try
            {
                try
                {
                    lock (ConcurrencyLock)
                    {
                        Log.Trace("Migration item {0}, concurrency 20 = {1}", itemId, _numberOfActiveTasks);
                        // Holding ConcurrencyLock while waiting lets only one caller at a time
                        // check and take a slot; others queue on the lock. A cancelled token ends
                        // the wait early, so a cancelled caller still increments and proceeds, and
                        // FlushFailedItems then handles the cancellation.
                        while (_numberOfActiveTasks >= 20 && !cancellationToken.IsCancellationRequested) { Task.Delay(500).Wait(); }
                        Interlocked.Increment(ref _numberOfActiveTasks);
                        incremented = true;
                    }

                    // The flush is synchronous, so it is moved to the thread pool; its exceptions
                    // are caught in FlushFailedItems and here.
                    await Task.Run(() => FlushFailedItems(configuration, itemId, cancellationToken, syncDirection));
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Migration item {0}, flush failed", itemId);
                }
            }
            finally
            {
                // The flag makes sure a slot is released only if one was taken, even when the wait
                // or the flush throws.
                if (incremented)
                {
                    Interlocked.Decrement(ref _numberOfActiveTasks);
                }
            }
        }

        public void MonitorMigrationFailedItems(Configuration configuration, string itemId)
        {
            if (!_featuresConfig.FeatureFailureItemsRetryEnabled)
            {
                Log.Trace("FailedItemAllocator is disabled");
                return;
            }

            lock (Lock)
            {
                // Only registers the item for background draining; unlike the foreground flush,
                // nothing is copied into Redis first.
                AddOrRemoveMigrationLatestFailedItem(configuration, itemId);
            }
        }

        private void RunFailedItemFlush(SyncDirection syncDirection)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            // The loop task is not awaited; each pass catches and logs its own errors, so one
            // failed pass does not stop later ones.
            _ = Task.Run(() =>
            {
                while (!_cancellationTokenSource.IsCancellationRequested)
                {
                    try
                    {
                        FlushFailedItemsBackground(syncDirection);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "FlushFailedItemsInBackground occurred for the syncDirection {syncDirection}", syncDirection);
                    }
                    try
                    {
                        // Pause of 15 seconds between background passes, cut short if the token
                        // source is cancelled.
                        Task.Delay(15000, _cancellationTokenSource.Token).Wait();
                    }
                    catch (OperationCanceledException)
                    {
                        Log.Trace("Thread cancelled");
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Waiting was interrupted for {syncDirection}", syncDirection);
                    }
                }
                Log.Trace("{syncDirection} while loop cancelled", syncDirection);
            }, _cancellationTokenSource.Token);
        }

        private void EventsSubscriber_StateChanged(object sender, StateChangedEventArgs e)
        {
            // The event's MigrationId is used as the snapshot key when looking up the item's
            // state.
            RemoveResolvedMigrationLatestFailedItem(e.MigrationId, e.ItemId, SyncDirection.Import);
        }

        private void FlushFailedItems(Configuration configuration, string itemId, CancellationTokenSource cancellationToken, SyncDirection syncDirection)
        {
            try
            {
                // The SQL-to-Redis copy runs outside Lock; only the cancellation check and the
                // registration below need it.
                SaveFailedItemToRedis(configuration, itemId, syncDirection, cancellationToken);
                lock (Lock)
                {
                    // Checking under Lock means a cancelled flush leaves no Redis hash behind and
                    // is never registered for the background drain.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        Log.Trace("Flush cancelled, clearing failed items from redis");
                        ClearFailedItemInRedis(configuration, itemId, syncDirection);
                        return;
                    }
                    // Registration is what lets the background loop and the state-change handler
                    // find this item later.
                    AddOrRemoveMigrationLatestFailedItem(configuration, itemId);
                }
                Log.Trace("Flush for {0} completed", itemId);
            }
            catch (OperationCanceledException)
            {
                Log.Trace("Flush was cancelled for {0}", itemId);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Flush failed for {0}", itemId);
            }
        }

        private void AddOrRemoveMigrationLatestFailedItem(Configuration configuration, string itemId)
        {
            // Creates the application entry on first use from this configuration; later calls for
            // the same application keep the first configuration. Callers hold Lock, so the
            // check-then-add does not race.
            if (!_lastForegroundFailedItemSnapshot.ContainsKey(configuration.ApplicationName))
            {
                _ = _lastForegroundFailedItemSnapshot.TryAdd(configuration.ApplicationName, new FailedItemState(configuration));
            }
            if (_lastForegroundFailedItemSnapshot.TryGetValue(configuration.ApplicationName, out FailedItemState state))
            {
                state.Add(itemId);
            }
        }

        private void RemoveResolvedMigrationLatestFailedItem(string migrationId, string itemId, SyncDirection sync)
        {
            Log.Trace("{itemId} is resolved", itemId);
            try
            {
                FailedItemState state;
                // Removal happens under Lock; when the last item of an application is removed, the
                // whole application entry goes, so the next background pass skips it.
                lock (Lock)
                {
                    if (_lastForegroundFailedItemSnapshot.TryGetValue(migrationId, out state))
                    {
                        state.Remove(itemId);
                        if (state.Count() == 0)
                        {
                            Log.Trace("Remove {0}", migrationId);
                            _ = _lastForegroundFailedItemSnapshot.TryRemove(migrationId, out _);
                        }
                    }
                }
                // No state means the migration id was never registered, so there is nothing to
                // drain.
                if (state == null)
                {
                    return;
                }
                // The captured state is still used after its entry may have been removed. Passing
                // true waits up to 20 minutes for the item lock and clears the Redis hash
                // afterwards.
                RemoveMigrationLatestFailedItemFromSqlAndRedis(state.Configuration, itemId, true, sync);
                // The item's lock key is dropped from the locker once the item is resolved.
                _ = _objects.TryRemove(CreateItemIdKey(state.Configuration.ImportDomain, itemId));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "RemoveMigrationItemsFromList failed for {0}", itemId);
            }
        }

        private void FlushFailedItemsBackground(SyncDirection syncDirection)
        {
            SyncDirection direction = syncDirection;
            // Quick exit without taking Lock when no item is registered.
            if (_lastForegroundFailedItemSnapshot.Count == 0)
            {
                return;
            }

            try
            {
                Log.Trace("Trigger FlushRedisFailedItems {syncDirection}", direction);

                List<string> applicationNames;
                lock (Lock)
                {
                    // Keys are copied under Lock so later adds or removals do not disturb the
                    // loop; an application removed in between is simply skipped by the TryGetValue
                    // below.
                    applicationNames = _lastForegroundFailedItemSnapshot.Select(k => k.Key).ToList();
                }
                foreach (string application in applicationNames)
                {
                    if (_lastForegroundFailedItemSnapshot.TryGetValue(application, out FailedItemState state))
                    {
                        // Up to 20 items of one application are drained at once; false means a
                        // busy item is skipped and the Redis hash is not cleared afterwards.
                        _ = Parallel.ForEach(state.GetItems(), new ParallelOptions { MaxDegreeOfParallelism = 20 }, itemId =>
                        {
                            RemoveMigrationLatestFailedItemFromSqlAndRedis(state.Configuration, itemId, false, direction);
                        });
                    }
                }
                Log.Trace("Trigger FlushRedisFailedItems {syncDirection} complete", direction);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "FlushRedisFailedItems occurred for the syncDirection {syncDirection}", direction);
            }
        }

        private void RemoveMigrationLatestFailedItemFromSqlAndRedis(Configuration configuration, string itemId, bool wait, SyncDirection syncDirection)
        {
            // The lock object comes from CreateItemIdKey, so every caller for the same domain and
            // item contends on the same object.
            string objectKey = _objects.GetLockObject(CreateItemIdKey(configuration.ImportDomain, itemId));
            Log.Trace("{0}.{1}, WaitForLock={2}", configuration.ImportDomain, itemId, wait);
            // A timeout of 1,200,000 ms (20 minutes) applies when wait is true; 0 means a single
            // try, so the background pass leaves an item alone while another thread holds it.
            if (Monitor.TryEnter(objectKey, wait ? 1200000 : 0))
            {
                try
                {
                    SaveFailedItemToRedis(configuration.SqlConnectionString, configuration.ImportDomain, configuration, itemId, syncDirection, wait);
                }
                catch (Exception e)
                {
                    // The drain rethrows its errors, and they are logged here so that one item's
                    // failure does not stop the Parallel.ForEach or the event handler.
                    Log.Error(e, "SaveFailedItemToRedis manual retry failed for migrationId {0}, {1}", itemId, e.Message);
                }
                finally
                {
                    Monitor.Exit(objectKey);
                }
            }
        }

        private string CreateItemIdKey(string applicationName, string itemId)
        {
            // Plain concatenation with no separator, e.g. domain "app" and item "42" give "app42".
            return $"{applicationName}{itemId}";
        }

        private void SetupRedisConnection(string sqlConnection, string itemId)
        {
            // Created once and then reused; the connection string and item id of the first call
            // decide the connection for every later call.
            if (_redisConnection == null)
            {
                _redisConnection = RedisConnectionHelper.GetCachedConnection(sqlConnection, itemId);
            }
        }

        private void SaveFailedItemToRedis(Configuration configuration, string itemId, SyncDirection syncDirection, CancellationTokenSource cancellationToken)
        {
            Stopwatch stopwatch = new();
            stopwatch.Start();
            // Single-server migrations keep their failed items only in SQL, so nothing is copied.
            if (!configuration.MultiServerMigration)
            {
                return;
            }

            SetupRedisConnection(configuration.SqlConnectionString, itemId);
            IDatabase redis = _redisConnection.GetDatabase(FailedItemCacheDatabase);
            // Rows are filtered on MigrationId equal to itemId.
            IEnumerable<IFailedItem> values = All<CentralFailedItemRetry>(configuration, itemId);
            int counter = 0;
            List<HashEntry> hashEntities = new(RedisMaxChunkSize);
            byte[] key = FailedItemHelper.GetKey(configuration.ImportDomain, itemId, syncDirection);
            foreach (IFailedItem value in values)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
                // Each hash field is the record's Id and its value the UTF-8 JSON of the record; a
                // repeated Id overwrites the earlier field.
                hashEntities.Add(new HashEntry(value.Id, Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(value))));
                counter++;
                // Writes every full chunk of 1000; for 2500 rows, writes happen at 1000 and 2000
                // and the last 500 go out below.
                if (counter % RedisMaxChunkSize == 0)
                {
                    _retryExecuter.Execute(() => redis.HashSet(key, hashEntities.ToArray()), $"while inserting {counter} items for {itemId}");
                    hashEntities.Clear();
                }
            }

            // After cancellation the remainder is not written, since the whole hash is cleared
            // just after.
            if (hashEntities.Count > 0 && !cancellationToken.IsCancellationRequested)
            {
                _retryExecuter.Execute(() => redis.HashSet(key, hashEntities.ToArray()), $"while inserting {counter} items for {itemId}");
            }
            if (cancellationToken.IsCancellationRequested)
            {
                Log.Trace("Flush cancelled, so clearing all failed items from redis for item");
                // Removes whatever chunks were already written, so a cancelled flush leaves no
                // partial hash.
                FailedItemHelper.ClearFailedItemsInRedis(configuration.ImportDomain, itemId, redis, _retryExecuter, syncDirection);
            }
            stopwatch.Stop();
            if (counter > 0)
            {
                Log.Trace("{0} rows are inserted into Redis: {1}:{2}, took {3}ms", counter, configuration.ImportDomain, itemId, stopwatch.ElapsedMilliseconds);
            }
            else
            {
                Log.Trace("Cannot find any items in DB for migrated files: {0}:{1}", configuration.ImportDomain, itemId);
            }
        }

        private static IEnumerable<IFailedItem> All<T>(Configuration configuration, string itemId) where T : IFailedItem, new()
        {
            // The type parameter chooses which table the non-cached accessor reads.
            IDbAccess dataAccess = DbAccessFactory.CreateNonCached(configuration, typeof(T), itemId, true, false, false);

            return dataAccess.GetObjectsDeferred<T>(new Dictionary<string, object> { { nameof(IFailedItem.MigrationId), itemId } }).OfType<IFailedItem>();
        }

        /// <summary>
        /// Despite the name, this overload reads the Redis hash for the domain in itemId and the
        /// item in itemId2, bulk-inserts the records into SQL and deletes them from Redis.
        /// </summary>
        private void SaveFailedItemToRedis(string sqlConnection, string itemId, Configuration configuration, string itemId2, SyncDirection syncDirection, bool isForeground)
        {
            try
            {
                Stopwatch stopwatch = new();
                stopwatch.Start();
                SetupRedisConnection(sqlConnection, itemId2);
                IDatabase redis = _redisConnection.GetDatabase(FailedItemCacheDatabase);
                IDbAccess targetDb = null; // set this later when items are found
                long counter = 0;
                while (true)
                {
                    byte[] key = FailedItemHelper.GetKey(itemId, itemId2, syncDirection);
                    // HashGetAll returns the whole hash, so one read can hold more than 1000
                    // entries.
                    HashEntry[] entities = _retryExecuter.Execute(() => redis.HashGetAll(key), "Get FailedItems from redis");
                    if (entities.Length == 0)
                    {
                        // nothing found, no need to delete  
                        break;
                    }
                    // Each value is parsed back into a CentralFailedItemRetry and turned into a
                    // dictionary for BulkInsert.
                    var items = entities.Select(q => Newtonsoft.Json.JsonConvert.DeserializeObject<CentralFailedItemRetry>(q.Value)).Select(DictionaryExtensions.AsDictionary).ToList();
                    // The SQL accessor is created only once the first non-empty batch shows there
                    // is something to insert.
                    targetDb ??= DbAccessFactory.Create(configuration, typeof(CentralFailedItemRetry), itemId2, true, false, false);
                    targetDb.BulkInsert(items);
                    counter += entities.Length;
                    // Only the fields just read are deleted, so entries written to the hash in the
                    // meantime stay for a later read.
                    _ = RetryHelper.GetDefault().Execute(() => redis.HashDelete(key, entities.Select(q => q.Name).ToArray()), $"Remove FailedItems {entities.Length} from redis {key}");
                    Log.Trace("{0} FailedItems {1} are removed from redis", entities.Length, itemId2);
                    // Another read happens only after exactly 1000 entries; 1500 entries are
                    // handled in one pass and stop here, while 1000 lead to one more read that
                    // finds the hash empty.
                    if (entities.Length != RedisMaxChunkSize)
                    {
                        break;
                    }
                }

                stopwatch.Stop();
                if (counter > 0)
                {
                    Log.Trace("{0} rows are inserted in SQL from Redis: {1}:{2}, took {3}ms", counter, itemId, itemId2, stopwatch.ElapsedMilliseconds);
                }
                // Background drains stop here; foreground drains also clear whatever remains in
                // the hash.
                if (!isForeground)
                {
                    return;
                }
                Log.Trace("Trigger cleanup");
                FailedItemHelper.ClearFailedItemsInRedis(itemId, itemId2, redis, _retryExecuter, syncDirection);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "SaveFailedItemToRedis failed");
                // Rethrown after logging so the caller's handler also sees the failure.
                throw;
            }
        }

        public void ClearFailedItemInRedis(Configuration configuration, string itemId, SyncDirection syncDirection)
        {
            // Uses the connection created by an earlier save call; this method does not set it up
            // itself.
            IDatabase redis = _redisConnection.GetDatabase(FailedItemCacheDatabase);
            FailedItemHelper.ClearFailedItemsInRedis(configuration.ImportDomain, itemId, redis, _retryExecuter, syncDirection);
        }
    }
}
