/*
 * Moves failed items between a Redis hash and a per-user SQLite store, in both directions.
 * ToSqlite reads a user's push-direction hash in one call, bulk-inserts the deserialized items
 * into a local database, then deletes the hash. FromSqlite groups items by user and writes each
 * group into that user's pull-direction hash in batches. Both methods return early when the retry
 * feature is off or no connection string is set, and both use one static connection multiplexer,
 * created by the first call, and Redis database 3.
 */
using Newtonsoft.Json;
using NLog;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using mireza.Common;
using mireza.Common.Exceptions;
using mireza.Common.Configs;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace mireza.Migration.Core.FailedItems
{
    public class RedisFailedItemsProvider : IFailedItemsProvider
    {
        private static readonly Logger _log = LogManager.GetLogger("RedisFailedItemsProvider");
        /// <summary>
        /// Static, so every instance reuses the first connection made; a later call with a
        /// different connection string or user id still gets this one.
        /// </summary>
        private static ConnectionMultiplexer _connectionMultiplexer;

        private readonly IRetryExecuter _retryExecuter;
        private readonly IFeaturesConfiguration _featuresConfig;

        public RedisFailedItemsProvider(IRetryExecuter retryExecuter, IFeaturesConfiguration featuresConfiguration)
        {
            _retryExecuter = retryExecuter ?? throw new ArgumentNullException(nameof(retryExecuter));
            _featuresConfig = featuresConfiguration ?? throw new ArgumentNullException(nameof(featuresConfiguration));
        }

        public void ToSqlite(Configuration configuration, string userId, IUserStatistics statistics)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            ThrowIf.Argument.IsNull(statistics, nameof(statistics));

            // The early returns come in this order: feature switch, then RunFailedItemsOnly mode,
            // then connection string; none of them touches the statistics status.
            if (!_featuresConfig.FeatureFailureItemsRetryEnabled)
            {
                _log.Trace("Retrying failed items disabled");
                return;
            }

            if (configuration.MigrationType != Enums.MigrationType.RunFailedItemsOnly)
            {
                return;
            }

            if (string.IsNullOrEmpty(configuration.SqlConnectionString))
            {
                _log.Warn("Sql connection string was not set, skipping failed items retry");
                return;
            }

            var stopWatch = Stopwatch.StartNew();
            // Saved so the finally block can restore the caller's status after the temporary
            // "Fetching" status, whether the work succeeds or fails.
            var statisticsStatus = statistics.Status;

            var totalCount = 0L;

            try
            {
                statistics.UpdateStatus("Fetching failed items from redis", MigrationState.InProgress);

                LazyLoadCachedConnection(
                    configuration.SqlConnectionString,
                    userId);

                var database = _connectionMultiplexer.GetDatabase(3);
                // This is the push-direction key for this domain and user; FromSqlite writes the
                // pull-direction key, so this method never reads what FromSqlite writes.
                var key = FailedItemHelper.GetKey(
                    configuration.ImportDomain,
                    userId,
                    SyncDirection.Push);

                // HashGetAll returns the whole hash at once, so a single read takes every item.
                HashEntry[] hashSetResult = _retryExecuter.Execute(
                    () =>
                    {
                        return database.HashGetAll(key);
                    },
                    "Getting all failed 'push' items for a given user from Redis cache");

                // The database is created only when there are items, so a user with no failed
                // items never gets a database or schema check.
                if (hashSetResult.Length > 0)
                {
                    IDbAccess dbAccess = DbAccessFactory.Create(configuration, typeof(FailedItemRetry), userId, true);
                    dbAccess.CheckSchema();

                    var allItems = new List<Dictionary<string, object>>(hashSetResult.Length);

                    // Each hash value is JSON for one FailedItemRetry, turned into a column
                    // dictionary for BulkInsert; a value that fails to deserialize throws, which
                    // skips both the insert and the Redis clear below.
                    allItems.AddRange(
                        hashSetResult.Select(o => (Dictionary<string, object>)JsonConvert.DeserializeObject<FailedItemRetry>(o.Value).AsDictionary()));

                    dbAccess.BulkInsert(allItems);

                    totalCount += hashSetResult.Length;
                }

                // We delete anyway even if there were zero items detected in Redis. In which case we won't have anything to upload
                FailedItemHelper.ClearFailedItemsInRedis(configuration.ImportDomain, userId, database, _retryExecuter, SyncDirection.Push);

                // The clear is reached only when no exception was thrown above. An empty hash
                // still gets here and throws FailMigrationException, which the next catch
                // rethrows, so the run fails instead of importing nothing.
                if (totalCount == 0)
                {
                    throw new FailMigrationException("There are no failed push items in redis cache to retry for user");
                }
            }
            catch (FailMigrationException) // Just bubble up
            {
                throw;
            }
            catch (Exception ex)
            {
                // Other errors are only logged, not rethrown, so execution continues past the
                // finally block to the debug line with totalCount as it stood.
                _log.Error(ex, "Was unable to prepare sqlite database for failed items retry for user: {0}", userId);
            }
            finally
            {
                if (stopWatch.IsRunning)
                {
                    stopWatch.Stop();
                }

                statistics.UpdateStatus(statisticsStatus, MigrationState.InProgress);
            }

            _log.Debug("Successfully saved {0} failed items in db (took {1} ms) for user {2}",
                totalCount, stopWatch.ElapsedMilliseconds, userId);
        }

        public void FromSqlite(Configuration configuration, List<FailedItemRetry> failedItems)
        {
            // Same feature switch as ToSqlite, but there is no migration-type check here; a null
            // or empty list returns before any connection is opened.
            if (!_featuresConfig.FeatureFailureItemsRetryEnabled)
            {
                _log.Trace("Retrying failed items disabled");
                return;
            }

            if (failedItems == null || failedItems.Count == 0)
            {
                return;
            }

            if (string.IsNullOrEmpty(configuration.SqlConnectionString))
            {
                _log.Warn("Sql connection string was not set, should not be using redis if no database is set, skipping persist failed items to redis");
                return;
            }

            try
            {
                // Connects with a fixed string in place of a user id; if ToSqlite ran first, its
                // connection is reused instead.
                LazyLoadCachedConnection(
                    configuration.SqlConnectionString,
                    "{IMPERSONATION_AUTH_TOKEN}");

                var database = _connectionMultiplexer.GetDatabase(3);

                // One Redis hash per user: the key combines the group's user id with the pull
                // direction, and each field is the item's Id holding its UTF-8 JSON, so a repeated
                // Id overwrites the earlier value.
                foreach (var userFailedItems in failedItems.GroupBy(o => o.UserId))
                {
                    byte[] key = FailedItemHelper.GetKey(
                        configuration.ImportDomain,
                        userFailedItems.Key,
                        SyncDirection.Pull);

                    var totalInserts = 0;
                    var hashEntries = new List<HashEntry>(1000);

                    foreach (var failedItem in userFailedItems)
                    {
                        hashEntries.Add(
                            new HashEntry(
                                failedItem.Id,
                                Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(failedItem))));

                        totalInserts++;

                        // Sends a HashSet every 1000 items and empties the buffer; e.g. 2500 items
                        // give writes at 1000 and 2000, and the remaining 500 are sent after the
                        // loop. The log text shows the running total, not the batch size.
                        if (totalInserts % 1000 == 0)
                        {
                            RetryHelper.GetDefault().Execute(
                                () => database.HashSet(
                                    key,
                                    hashEntries.ToArray(),
                                    CommandFlags.None),
                                $"HashSet {totalInserts} failed items in '{userFailedItems.Key}' Redis DB");

                            hashEntries.Clear();
                        }
                    }

                    // Flushes the partial last batch; when the count is an exact multiple of 1000
                    // the buffer is already empty and nothing more is sent.
                    if (hashEntries.Count > 0)
                    {
                        RetryHelper.GetDefault().Execute(
                            () => database.HashSet(
                                key,
                                hashEntries.ToArray(),
                                CommandFlags.None),
                            $"HashSet {totalInserts} failed items in '{userFailedItems.Key}' Redis DB");

                        hashEntries.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a batch that still fails after retries, stops all
                // remaining users and is only logged; batches already written stay in Redis.
                _log.Error(ex, "Was unable to save failed items to {0}. Exception: {1}", "Redis cache", ex.Message);
            }
        }

        /// <summary>
        /// Creates the shared multiplexer only on first use; once it exists, the arguments of later
        /// calls are ignored.
        /// </summary>
        private static void LazyLoadCachedConnection(string connectionString, string userId)
        {
            if (_connectionMultiplexer == null)
            {
                _connectionMultiplexer = RedisConnectionHelper.GetCachedConnection(
                  connectionString, userId);
            }
        }
    }
}
