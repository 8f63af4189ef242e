using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using mireza.Common;
using mireza.Common.Database;
using NLog;
using StackExchange.Redis;

namespace mireza.Migration.Core
{
    /// <summary>
    /// This class manages the recording and querying of objects exported during migration
    /// </summary>
    public class MigrationHistoryManager
    {
        #region Fields

        /// <summary>
        /// Global locking object
        /// </summary>
        private static readonly object MutualLock = new object();

        /// <summary>
        /// Locking object used when making the initial connection to redis
        /// </summary>
        private static readonly object MutualRedisLock = new object();

        /// <summary>
        /// Logger
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger("MigrationHistoryManager");

        /// <summary>
        /// Retry configuration for migration history items
        /// </summary>
        private static readonly RetryExecuterBase _migrationHistoryRetry
            = new RetryExecuterBase(new RetryExecuterManualConfiguration(100, 500, 10000));

        #endregion Fields

        #region Properties

        /// <summary>
        /// Created lazily on first use and shared by every caller; stays null when multi-server
        /// migration is off, so code that reads it must run only on the multi-server path.
        /// </summary>
        private static ConnectionMultiplexer _connection;

        /// <summary>
        /// Set once the Redis history for a user has been loaded into the in-memory dictionary;
        /// ClearMultiServer resets it so the next lookup reloads from Redis.
        /// </summary>
        private static bool _initialized;

        /// <summary>
        /// In-memory mirror of SHA1-hashed item ids to cached history entries, used only for
        /// multi-server Redis history. Writes and creation are guarded by MutualLock.
        /// </summary>
        private static Dictionary<string, MigrationHistoryCache> _migrationHistory;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Only needed for its side effect of filling _connection; the returned multiplexer is
        /// discarded.
        /// </summary>
        private static void ConnectToRedis(Configuration configuration, string userId)
        {
            GetConnectionToRedis(configuration, userId);
        }

        private static ConnectionMultiplexer GetConnectionToRedis(Configuration configuration, string userId)
        {
            lock (MutualRedisLock)
            {
                // A connection is opened only for multi-server migration, and only once; after
                // that, later calls return the cached instance whatever configuration is passed.
                if (_connection == null && configuration.MultiServerMigration)
                {
                    _connection = RedisConnectionHelper.GetConnection(configuration, userId);
                }
                return _connection;
            }
        }

        /// <summary>
        /// Dispose the redis connection
        /// </summary>
        public static void Dispose()
        {
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
        }

        /// <summary>
        /// Gets a full key for the user based on instance and user id
        /// </summary>
        /// <param name="configuration">Migration configuration.</param>
        /// <param name="userId">Id of user</param>
        /// <returns>A key built on instance and user id</returns>
        public static byte[] GetKey(Configuration configuration, string userId)
        {
            return GetKey(configuration.ImportDomain, userId);
        }

        /// <summary>
        /// Gets a full key for the user based on instance and user id
        /// </summary>
        /// <param name="importDomain">Import environment domain</param>
        /// <param name="userId">Id of user</param>
        /// <returns>A key built on instance and user id</returns>
        public static byte[] GetKey(string importDomain, string userId)
        {
            // The domain and user id are joined with an underscore and hashed with SHA1, so the
            // same pair always maps to the same Redis key. For example, "contoso.com" and "u1" are
            // hashed as "contoso.com_u1".
            return StringUtil.SHA1Bytes(string.Join("_", importDomain, userId));
        }

        /// <summary>
        /// Clear out migration cache.
        /// </summary>
        /// <param name="configuration">Migration configuration</param>
        /// <param name="userIds">List of userIds who have completed migration for this environment</param>
        /// <param name="clearAll">If <see langword="true"/> the entire migration cache will be deleted from redis</param>
        public static void ClearMultiServer(Configuration configuration, List<string> userIds, bool clearAll = false)
        {
            // only ever clear redis on server
            if (configuration.MultiServerMigration && configuration.MigrationHistoryLocation == DatabasePlatform.Redis)
            {
                // Called with a null user id because the clear is not tied to one user.
                ConnectToRedis(configuration, null);

                lock (MutualLock)
                {
                    if (_migrationHistory != null)
                        _migrationHistory.Clear();

                    // Clearing the mirror alone is not enough: this flag must also be reset, or
                    // HadHistoryResult would keep treating the now-empty dictionary as fully
                    // loaded.
                    _initialized = false;
                }

                if (userIds != null && userIds.Count > 0)
                {
                    // clear out the date on redis
                    RedisKey[] keys = new RedisKey[userIds.Count];
                    // Shared index for the ForEach lambda below. It fills keys in the same order
                    // as userIds.
                    int i = 0;

                    // iterate the user Ids and get the keys - keys are domain_user hashed.
                    userIds.ForEach(e => keys[i++] = GetKey(configuration, e));

                    // retry task
                    var retry = new RetryExecuterBase(new RetryExecuterManualConfiguration(25, 750, 10000));

                    // execute
                    retry.Execute(
                        () => _connection.GetDatabase(RedisDatabase.MigrationHistory).KeyDelete(keys),
                        "MigrationHistory.KeyDelete.Redis");

                    // cleanup
                    try
                    {
                        // close any sqlite connections.
                        System.Data.SQLite.SQLiteConnection.ClearAllPools();

                        // Local SQLite history files sit in a per-domain folder. The pools were
                        // cleared first so that no open handle blocks deletion.
                        var path = new DirectoryInfo(configuration.StorageContext.GetDomainHistoryFolder(configuration.ImportDomain));

                        if (path.Exists)
                        {
                            var options = new ParallelOptions { MaxDegreeOfParallelism = 50 };
                            if (clearAll)
                            {
                                // If clear all, just delete all the files.
                                Parallel.ForEach(path.GetFiles(), options, f => SafeDelete(f.FullName));
                            }
                            else
                            {
                                // Without clearAll, only each listed user's database file and its
                                // journal are removed; other users' files in the folder remain.
                                Parallel.ForEach(userIds.Select(userId => string.Format("migrate_{0}.sqlite", userId)), options, f =>
                                {
                                    try
                                    {
                                        var file = Path.Combine(path.FullName, f);
                                        var journal = file + ".sqlite-journal";
                                        SafeDelete(file);
                                        SafeDelete(journal);
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.Error(e, "Error in cleanup of local database for Multi-Server processing");
                                    }
                                });
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e, "Error in cleanup of local database for Multi-Server processing");
                    }
                }
            }
            else
            {
                // Reached when history is not multi-server Redis, even if userIds is empty.
                throw new Exception("User can only use the clear function with a database backend of redis.");
            }
        }

        private static string GetItemQueueRedisKey(Configuration configuration, string userId)
        {
            // No separator is placed between application name and user id; this string names the
            // cross-process mutex that serialises saves and sends for one user.
            return "MigrationHistoryQueue_" + configuration.ApplicationName + userId;
        }

        /// <summary>
        /// Persists migration items
        /// </summary>
        /// <param name="configuration">Migration configuration</param>
        /// <param name="userId">Id of user</param>
        /// <param name="id">Id of item being recorded</param>
        /// <param name="hash">Content to be used in verification</param>
        /// <param name="resultType">Type of item (Mail, Calendar, Permissions, etc)</param>
        /// <param name="size">Size of item in bytes</param>
        /// <param name="resultCode">HTTP-formatted result code</param>
        public static void SaveHistoryResult(Configuration configuration, string userId, string id, string hash = "", MessageType resultType = MessageType.Mail, long size = 0, int resultCode = 200)
        {
            if (configuration.MultiServerMigration && configuration.MigrationHistoryLocation == DatabasePlatform.Redis)
            {
                // In multi-server mode, saving runs under the per-user mutex so it cannot
                // interleave with SendExecute pushing and clearing the same user's local cache.
                MutexLocker.LockAndExecute(delegate
                {
                    SaveHistoryResultItem(configuration, userId, id, hash, resultType, size, resultCode);
                }, GetItemQueueRedisKey(configuration, userId));
            }
            else
            {
                SaveHistoryResultItem(configuration, userId, id, hash, resultType, size, resultCode);
            }
        }

        private static void SaveHistoryResultItem(
            Configuration configuration,
            string userId,
            string id,
            string hash = "",
            MessageType resultType = MessageType.Mail,
            long size = 0,
            int resultCode = 200)
        {
            // A null id is silently ignored rather than recorded.
            if (id == null)
            {
                return;
            }

            // ensure connection is up if multiserver is going
            ConnectToRedis(configuration, userId);

            IMigrationHistory history;
            var dt = DateTime.UtcNow;

            PersistentHistoryItem psi = null;
            if (configuration.MultiServerMigration && configuration.MigrationHistoryLocation == DatabasePlatform.Redis)
            {
                // Ids are SHA1-hashed so that the stored and looked-up form match
                // HadHistoryResult, which hashes the same way.
                id = StringUtil.SHA1(id);
                // just store the id in the db
                history = new MigrationHistoryCache(configuration, userId, id)
                {
                    Hash = hash,
                };

                // this is the one part that doesn't rebuild after multi - intentional
                var temp = StringUtil.SpookyHash64(id);
                // The statistics item is keyed by a 64-bit SpookyHash of the already SHA1-hashed
                // id, rendered as a decimal string.
                psi = new PersistentHistoryItem(configuration, userId, temp.ToString())
                {
                    ConfigurationId = configuration.ApplicationName,
                    ItemType = (int)resultType,
                    Size = size,
                    Time = dt
                };

                // just mirror the hash to the global dictionary for multiserver processing
                lock (MutualLock)
                {
                    if (_migrationHistory == null)
                    {
                        _migrationHistory = new Dictionary<string, MigrationHistoryCache>();
                    }
                    // The entry is mirrored in memory so that later HadHistoryResult calls in this
                    // process see the item without reloading from Redis.
                    _migrationHistory[id] = new MigrationHistoryCache
                    {
                        Hash = hash,
                        UserId = userId,
                        Id = id
                    };
                }
            }
            else
            {
                // local sqlite history
                history = new MigrationHistory(configuration, userId, id)
                {
                    Hash = hash,
                };
                psi = new PersistentHistoryItem(configuration, userId, id)
                {
                    ConfigurationId = configuration.ApplicationName,
                    ItemType = (int)resultType,
                    Size = size,
                    Time = dt
                };
            }

            // The history record is saved before the statistics item; both use the flag true.
            history.Save(true);
            psi.Save(true);
        }

        /// <summary>
        /// Sends the results of migration processing to a redis queue
        /// </summary>
        /// <param name="configuration">Migration configuration</param>
        /// <param name="userId">Id of user</param>
        public static void SendToRedis(Configuration configuration, string userId)
        {
            // doing this for multiserver operations
            if (configuration.MigrationHistoryLocation != DatabasePlatform.Redis)
                return;

            // Takes the same per-user mutex as SaveHistoryResult, so no save lands between reading
            // the local cache and clearing it.
            MutexLocker.LockAndExecute(delegate
            {
                SendExecute(configuration, userId);
            }, GetItemQueueRedisKey(configuration, userId));
        }

        private static void SendExecute(Configuration configuration, string userId)
        {
            // If the user has no local cache file, there is nothing to send.
            var file = configuration.StorageContext.Database.GetHistoryCacheLocation(configuration.ApplicationName, userId);
            // if the file doesn't exist - just exit
            if (!File.Exists(file))
            {
                return;
            }

            // populate connection
            ConnectToRedis(configuration, userId);

            // get the user key and push to redis
            var key = GetKey(configuration, userId);
            // dump the data
            SendBytesToRedis<MigrationHistoryCache>(configuration, RedisDatabase.MigrationHistory, userId, key);
            // throw in the import domain in the values
            SendBytesToRedis<PersistentHistoryItem>(configuration,
                RedisDatabase.TempDataStatistics,
                userId,
                System.Text.Encoding.ASCII.GetBytes(configuration.ImportDomain));
        }

        private static void SendBytesToRedis<T>(Configuration configuration, RedisDatabase redisDatabase, string userId, byte[] key) where T : IByteConvertible, new()
        {
            // Opened with writes disabled, yet Clear is called on it after pushing.
            var db = DbAccessFactory.Create(configuration, typeof(T), userId, true);

            // select the user's items.
            var selected = db.GetObjects<T>(
                new Dictionary<string, object> { { "1", userId } },
                null,
                false);

            // With no rows, nothing is pushed and the local table is left untouched.
            if (selected.Count > 0)
            {
                var data = _connection.GetDatabase(redisDatabase);

                // convert to bytes
                var bytes = new RedisValue[selected.Count];
                int j = 0;
                foreach (var item in selected)
                {
                    bytes[j++] = item.GetBytes();
                }

                Logger.Debug("Pushing {0} items to Redis for type {1}", bytes.Length, typeof(T).Name);
                // The push runs first and the local rows are cleared after it. If the push throws,
                // the data stays local for the next send, so an item is never cleared before
                // reaching Redis.
                RetryHelper.GetDefault().Execute(
                    () => data.ListRightPush(key, bytes),
                    "MigrationHistory.ListRightPush.Redis");

                // clear out the db
                db.Clear();
            }
        }

        /// <summary>
        /// Determines if an item of history is present locally.
        /// </summary>
        /// <param name="configuration">Migration configuration</param>
        /// <param name="userId">Id of user</param>
        /// <param name="id">Id of item to check in history.</param>
        /// <returns>True if history has item, false otherwise.</returns>
        public static bool HadHistoryResult(Configuration configuration, string userId, string id)
        {
            string hash;
            return HadHistoryResult(configuration, userId, id, out hash);
        }

        /// <summary>
        /// Determines if an item of history is recorded.
        /// </summary>
        /// <param name="configuration">Migration configuration</param>
        /// <param name="userId">Id of user</param>
        /// <param name="id">Id of item to check in history.</param>
        /// <param name="hash">Hash of the content (MailHashCode)</param>
        /// <returns>True if history has item, false otherwise.</returns>
        public static bool HadHistoryResult(Configuration configuration, string userId, string id, out string hash)
        {
            // A null id never counts as migrated; in that case the hash is empty and AutoRestart
            // handling is skipped.
            if (id == null)
            {
                hash = string.Empty;
                return false;
            }

            bool result;
            if (configuration.MultiServerMigration && configuration.MigrationHistoryLocation == DatabasePlatform.Redis)
            {
                id = StringUtil.SHA1(id);

                lock (MutualLock)
                {
                    if (_migrationHistory == null)
                    {
                        _migrationHistory = new Dictionary<string, MigrationHistoryCache>();
                    }
                }

                // The flag is read outside any lock, so concurrent first calls may each load from
                // Redis. Repeat loads are harmless because they overwrite the same keys.
                if (_initialized == false)
                {
                    var timer = Stopwatch.StartNew();
                    try
                    {
                        Logger.Debug("Loading all items locally: attempting to load from Redis");

                        ConnectToRedis(configuration, userId);

                        MutexLocker.LockAndExecute(
                            delegate
                        {
                            var key = GetKey(configuration, userId);
                            RedisValue[] values;
                            // A separate short-lived connection is opened for the bulk read and
                            // disposed afterwards, instead of using the shared _connection.
                            using (var connection = RedisConnectionHelper.GetConnection(configuration, userId))
                            {
                                var database = connection.GetDatabase(RedisDatabase.MigrationHistory);
                                Func<RedisValue[]> function =
                                    () => database.ListRange(key);

                                values = _migrationHistoryRetry.Execute(function, "MigrationHistory.ListRange.Redis");
                            }

                            if (values != null)
                            {
                                foreach (var val in values)
                                {
                                    var mh = ConvertToMigrationHistory(val, userId);
                                    // Later list entries with the same id overwrite earlier ones,
                                    // so the last value pushed wins.
                                    lock (MutualLock)
                                    {
                                        _migrationHistory[mh.Id] = mh;
                                    }
                                }
                            }

                            // This log line runs outside the null check and assumes the retry
                            // returned an array.
                            Logger.Debug("{0} items loaded from Redis in {1}ms.", values.Length, timer.ElapsedMilliseconds);
                        },
                            "LoadMigrationHistory");

                        timer.Stop();
                        Logger.Debug("{0} items held in local history after {1}ms.", _migrationHistory.Count, timer.ElapsedMilliseconds);

                        // Set only after a load that did not throw, so a failed load is retried on
                        // the next call.
                        _initialized = true;
                    }
                    finally
                    {
                        if (timer.IsRunning)
                        {
                            timer.Stop();
                        }
                    }
                }

                MigrationHistoryCache history;
                result = _migrationHistory.TryGetValue(id, out history);
                hash = result ? history.Hash : string.Empty;
            }
            else
            {
                var history = new MigrationHistory(configuration, userId, id);
                result = history.Load(id);
                hash = result ? history.Hash : string.Empty;
            }

            if (configuration.AutoRestartCrashedUsers)
            {
                try
                {
                    // An item already recorded clears the user's in-progress marker. Otherwise,
                    // the id is saved as the item now being processed so that a crashed user can
                    // be restarted.
                    if (result)
                    {
                        InternalProcessingItem.Delete(configuration, userId);
                        return true;
                    }

                    InternalProcessingItem.Save(configuration, userId, id);
                }
                catch (Exception)
                {
                    // no-op - try best shot
                }

                // With auto-restart on, an item not in history still counts as done if it is in
                // the exporter's skip list. Exceptions from the marker calls are swallowed.
                return UserExporterBase.SkipsIds.ContainsKey(id);
            }

            return result;
        }

        /// <summary>
        /// Converts an item to the MigrationHistory.
        /// </summary>
        /// <param name="ba">byte item that is a serialized MigrationHistory.</param>
        /// <param name="userId">user id being converted</param>
        /// <returns>A MigrationHistory or Null if deserialization or conversion fails.</returns>
        public static MigrationHistoryCache ConvertToMigrationHistory(byte[] ba, string userId)
        {
            var value = new MigrationHistoryCache
            {
                UserId = userId
            };
            value.FromBytes(ba);

            // The hash is normalised to empty so callers never get null from a deserialised entry.
            if (value.Hash == null)
                value.Hash = string.Empty;
            
            return value;
        }

        // try to delete any file
        internal static void SafeDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    // Checking existence first avoids a warning for files that were never created.
                    // Other failures are only logged, so cleanup never throws.
                    File.Delete(path);
                }
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Error deleting local history file : " + path + ".  Will attempt to delete later.");
            }
        }

        #endregion Methods
    }
}
