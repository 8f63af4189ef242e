/*
 * Moves per-user migration history from local storage into Redis, and clears it again across
 * servers. SendToRedis runs under a per-user mutex. It pushes the user's MigrationHistoryCache
 * records to a list in the MigrationHistory database and PersistentHistoryItem records to a domain
 * list in TempDataStatistics, clearing each local store after its push. ClearMultiServer deletes
 * the given users' history lists, then removes their local .mig and .mig.pt files, or every file
 * in the domain history folder when clearAll is set. It returns one success or failure entry per
 * item, and both paths use the same cached Redis connection lookup.
 */
using mireza.Common;
using MelveVia.Grpc.Common.Models;

using NLog;

using Pri.LongPath;

using StackExchange.Redis;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace mireza.Migration.Core
{
    public class MigrationHistoryServerManager
    {
        public MigrationHistoryServerManager() { }
        private static readonly Logger log = LogManager.GetLogger(nameof(MigrationHistoryServerManager));


        /// <summary>
        /// Executes a GetConnection but ignores the results. This method is used to verify if the connection exists in cache.
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="msg"></param>
        private static void GetRedisConnectorMasterEndpoint(Configuration configuration, string msg)
        {
            GetRedisConnectorConnect(configuration, msg);
        }

        private static ConnectionMultiplexer GetRedisConnectorConnect(Configuration configuration, string msg)
        {
            return RedisConnectionHelper.GetCachedConnection(configuration, msg, null);
        }

        /// <summary>
        /// Clear the migration History for specific users or all users
        /// 
        /// When import into an empty mailboxes, then you need to clear only the specific time from time to time
        /// During the testing phase then you can do a complete clear.
        /// 
        /// IMPORTANT: This process is designed to be the only process that clears the redis with the specified keys!
        /// 
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="userIds"></param>
        /// <param name="clearAll"></param>
        public static DeleteMigrationHistoryResult ClearMultiServer(Configuration configuration, List<string> userIds, bool clearAll = false)
        {
            // The ResultSet
            ConcurrentBag<DeleteMigrationHistoryItemResult> concurrentDeleteMigrationHistoryItemResults = new ConcurrentBag<DeleteMigrationHistoryItemResult>();

            // Only on MultiServer
            if (!configuration.MultiServerMigration || configuration.MigrationHistoryLocation != DatabasePlatform.Redis)
            {
                // Both multi-server mode and Redis as the history location are required. Otherwise
                // nothing is cleared and a plain Exception is thrown.
                throw new Exception($"{nameof(ClearMultiServer)} is only supported on Redis!");
            }
            const string REDIS_DELETE_MAX_ERROR_MSG = "Delete Migration History Redis Cache";

            // Check that the Redis Connection is valid otherwise the retry engine will continue for ever.
            GetRedisConnectorMasterEndpoint(configuration, null);

            // Clear Redis Cache
            if (userIds != null && userIds.Count > 0)
            {
                // One key is built per user id with the same SHA1 derivation that SendToRedis uses
                // for its list, so exactly those lists are deleted. The counter fills the array in
                // list order, for example ["u1","u2"] gives keys at index 0 and 1, and all keys go
                // into one KeyDelete call.
                var mailBarReference = new RedisKey[userIds.Count];
                var mailBarReferenceItemCounter = 0;
                userIds.ForEach(m => mailBarReference[mailBarReferenceItemCounter++] = MigrationHistoryHelper.GetKey(configuration, m));

                var retryEngine = new RetryExecuterBase(new RetryExecuterManualConfiguration(25, 750, 10000));
                var redisConnection = RedisExtensions.GetDatabase(GetRedisConnectorConnect(configuration, REDIS_DELETE_MAX_ERROR_MSG), RedisDatabase.MigrationHistory);
                // The deleted-key count returned by KeyDelete is discarded.
                _ = ((IRetryExecuter)retryEngine).Execute(() => redisConnection.KeyDelete(mailBarReference), "Delete Migration History Redis Keys");
            }

            // Disk clearing runs when users are listed or clearAll is set. clearAll on its own
            // deletes no Redis keys, because keys are only removed for listed users.
            if ((userIds != null && userIds.Count > 0) || clearAll)
            {


                // Cleat the Disk
                try
                {
                    // SQLite connection pools are cleared first, so pooled connections are
                    // released before the history files are deleted.
                    DatabaseCreator.SQLiteClearAllPools();

                    var directoryInfo = new DirectoryInfo(configuration.StorageContext.GetDomainHistoryFolder(configuration.ImportDomain));

                    if (directoryInfo.Exists)
                    {
                        // Deletes run in parallel, with at most 50 at a time, and each adds its
                        // own result to the concurrent bag.
                        var options = new ParallelOptions() { MaxDegreeOfParallelism = 50 };
                        if (clearAll)
                        {
                            // With clearAll, every file in the domain history folder is removed
                            // and the listed user ids are ignored here. Each result uses the file
                            // name as its ItemId.
                            Parallel.ForEach(directoryInfo.GetFiles(), options, (FileInfo f) =>
                            {
                                DeleteMigrationHistoryItemResult deleteMigrationHistoryItemResult = new DeleteMigrationHistoryItemResult()
                                {
                                    Success = true,
                                    ItemId = f.Name
                                };
                                try
                                {
                                    SafeFileUtils.RemoveFileSafe(f.FullName);
                                }
                                catch (Exception ex)
                                {
                                    log.Error(ex, $"ClearMultiServer: '{f}'");

                                    deleteMigrationHistoryItemResult.ExceptionMessage = ex.Message;
                                    deleteMigrationHistoryItemResult.Success = false;
                                }

                                // Add the result
                                concurrentDeleteMigrationHistoryItemResults.Add(deleteMigrationHistoryItemResult);
                            });
                        }
                        else
                        {
                            // Otherwise only the listed users' files are removed. Each user maps
                            // to "<sanitised id>.mig" and its ".mig.pt" companion, so user u1
                            // gives u1.mig and u1.mig.pt if sanitising leaves the id unchanged.
                            Parallel.ForEach(userIds, options, (o) =>
                            {
                                // Get the sanitise UserId
                                var fileName = string.Format(@"{0}{1}", StringUtil.SanitiseUserId(o), ".mig");

                                // Create the Result
                                DeleteMigrationHistoryItemResult deleteMigrationHistoryItemResult = new DeleteMigrationHistoryItemResult()
                                {
                                    Success = true,
                                    ItemId = o
                                };

                                // Remove the files that might still be on the system
                                try
                                {
                                    string fullFileName = Path.Combine(directoryInfo.FullName, fileName);

                                    string fileNameDelta = fullFileName + ".pt";
                                    // A failure on either file marks the whole user as failed. If
                                    // the .mig delete throws, the .pt delete is not attempted.
                                    SafeFileUtils.RemoveFileSafe(fullFileName);
                                    // Now the delta!
                                    SafeFileUtils.RemoveFileSafe(fileNameDelta);
                                }
                                catch (Exception ex)
                                {
                                    log.Error(ex, $"ClearMultiServer: '{o}'");

                                    // Update the result
                                    deleteMigrationHistoryItemResult.ExceptionMessage = ex.Message;
                                    deleteMigrationHistoryItemResult.Success = false;
                                }

                                // Add the result
                                concurrentDeleteMigrationHistoryItemResults.Add(deleteMigrationHistoryItemResult);
                            });
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Failures outside the per-item handlers, such as reading the folder, are
                    // logged and not rethrown. The returned list can therefore be empty or
                    // partial, and it is also empty when the folder does not exist.
                    log.Error(ex, $"ClearMultiServer");
                }
            }

            // Create Results

            return new DeleteMigrationHistoryResult()
            {
                DeletedHistoryItems = concurrentDeleteMigrationHistoryItemResults.ToList()
            };
        }
        /// <summary>
        /// Moves every locally stored record of type T for one user into a Redis list. It loads all
        /// objects with that UserId, converts each one through GetBytes, and appends them under
        /// retry with one ListRightPush to historyKey. It clears the local store only after the
        /// push returns, so if the push throws the records stay for a later send. When the user has
        /// no records, nothing is sent and nothing is cleared.
        /// </summary>
        private static void SendHashesToRedis<T>(Configuration configuration, RedisDatabase redisDatabase, string ueserId, byte[] historyKey) where T : IByteConvertible, new()
        {
            IDbAccess dbAccess = DbAccessFactory.Create(configuration, typeof(T), ueserId, true);
            List<T> historyItems = dbAccess.GetObjects<T>(new Dictionary<string, object> { { "UserId", ueserId } });
            if (historyItems.Count > 0)
            {
                var database = RedisExtensions.GetDatabase(GetRedisConnectorConnect(configuration, ueserId), redisDatabase);

                var ba = new RedisValue[historyItems.Count];
                int n = 0;
                foreach (T item in historyItems)
                {
                    ba[n++] = item.GetBytes();
                }

                log.Trace("SendToRedis Adding {0} records to redis {1}", ba.Length, typeof(T).Name);
                // The list length that ListRightPush returns is not used.
                var responseCode = RetryHelper.GetDefault().Execute(() => database.ListRightPush(historyKey, ba), "Redis_HMHistoryCount");
                dbAccess.Clear();
            }
        }

        public static void SendToRedis(Configuration configuration, string userId)
        {
            var tempConfiguration = configuration;
            var tempuserId = userId;

            if (tempConfiguration.MigrationHistoryLocation != DatabasePlatform.Redis)
            {
                return;
            }

            // The work runs under a mutex named from the application and user id, so concurrent
            // sends for the same user run one at a time.
            MutexLocker.LockAndExecute(() =>
            {
                // Only send if there is a data
                var cacheFile = tempConfiguration.StorageContext.Database.GetHistoryCacheLocation(tempConfiguration.ApplicationName, tempuserId);

                // No cache file means no pending history, so Redis is not contacted.
                if (!File.Exists(cacheFile))
                {
                    return;
                }

                GetRedisConnectorMasterEndpoint(tempConfiguration, tempuserId);

                byte[] historyKey = MigrationHistoryHelper.GetKey(tempConfiguration, tempuserId);
                // History entries go to a per-user list keyed by MigrationHistoryHelper.GetKey,
                // the same key that ClearMultiServer deletes.
                SendHashesToRedis<MigrationHistoryCache>(tempConfiguration, RedisDatabase.MigrationHistory, tempuserId, historyKey);
                // PersistentHistoryItem records go to a different database, under a key made of
                // the import domain's ASCII bytes. All users of a domain therefore append to one
                // shared list, and ClearMultiServer does not delete that list.
                SendHashesToRedis<PersistentHistoryItem>(tempConfiguration, RedisDatabase.TempDataStatistics, tempuserId, Encoding.ASCII.GetBytes(tempConfiguration.ImportDomain));

            }, MigrationHistoryHelper.GetMutexId(tempConfiguration, tempuserId));
        }
    }
}
