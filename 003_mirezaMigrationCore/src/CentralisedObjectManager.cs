/*
 * Moves records of type T between per-user local cache databases and one shared central storage
 * database. WriteObject saves a record. SendObjectsToCentralStorage later drains each listed
 * user's local tables, adds any batch left from a failed run, bulk-inserts everything centrally
 * and, on the final call, removes local cache files left empty. Per-user steps run under a named
 * mutex whose key is built from the application name and the user id. The failure counter and
 * retry list are static, so every caller using the same T shares them.
 */
using mireza.Common;
using mireza.Common.Database;
using mireza.Migration.Core.CustomExceptions;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace mireza.Migration.Core
{
    public class CentralisedObjectManager<T> where T : InternalBase, new()
    {
        private static readonly Logger _logger = LogManager.GetLogger("CentralisedObjectManager");

        /// <summary>
        /// Serialises SendObjectsToCentralStorage inside this process, which keeps the retry list
        /// and the export batch from being mixed between calls.
        /// </summary>
        private static readonly object _threadLock = new object();
        /// <summary>
        /// Counts consecutive failed synchronisations and is reset to 0 after a successful one. It
        /// is read before the lock is taken.
        /// </summary>
        private static int _exceptionCounter;
        /// <summary>
        /// Records whose bulk insert failed; the next SendObjectsToCentralStorage call sends them
        /// again.
        /// </summary>
        private static readonly List<T> _lastExceptionObjects = new List<T>();

        /// <summary>
        /// Write an object to the central cache
        /// </summary>
        /// <param name="configuration">Current Configuration</param>
        /// <param name="record">object to save in cache</param>

        public static void WriteObject(Configuration configuration, T record)
        {
            ThrowIf.Argument.IsNull(configuration, "configuration");
            ThrowIf.Argument.IsNull(record, "record");

            // The mutex is taken only for multi-server migrations; otherwise the record is saved
            // without it.
            if (configuration.MultiServerMigration)
            {
                MutexLocker.LockAndExecute(() => record.Save(true),
                    GetLockRecordId(configuration, record.UserId));
            }
            else
            {
                record.Save(true);
            }
        }

        /// <summary>
        /// Sends the locally saved objects to the central storage.
        /// CARE! The method clears the local cache -> only invoke this method, when all matters where exported!
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="userIds">all user id, which had exported messages in this cache</param>
        /// <param name="final">defines if this is the final call. If yes delete all locale database files for the specified ids</param>
        /// <returns></returns>
        public static void SendObjectsToCentralStorage(Configuration configuration, IEnumerable<string> userIds, bool final = false)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userIds, nameof(userIds));

            // Ten straight failures still allow another attempt; once the counter reaches 11,
            // every call throws here without touching any cache.
            if (_exceptionCounter > 10)
            {
                throw new SynchronizeException();
            }

            lock (_threadLock)
            {
                var exportObjects = new List<T>();
                // Tells the catch block whether the retry list is already in exportObjects, so it
                // is neither lost nor added twice.
                var retryAppended = false;
                try
                {
                    var localDatabaseIds = new List<LocalDatabaseEntry>();

                    // get all available local databases
                    foreach (var id in userIds)
                    {
                        // Reading and clearing a user's cache runs under that user's mutex key,
                        // the same key WriteObject and DeleteObjectsFromCentralStorage use.
                        MutexLocker.LockAndExecute(() =>
                        {
                            var localCache = configuration.StorageContext.Database.GetCentralisedObjectCacheLocation(configuration.ApplicationName, id);

                            // Users with no local cache file are skipped and add nothing to the
                            // batch.
                            if (File.Exists(localCache))
                            {
                                var access = DbAccessFactory.Create(configuration, typeof(T), id, true, false);

                                // Reads every row with no constraints. After the clear below,
                                // these records exist only in exportObjects until the central
                                // insert succeeds or the catch block moves them to the retry list.
                                exportObjects.AddRange(access.GetObjects<T>(null, null, false, -1));

                                // clear table!
                                access.Clear();

                                // A file is queued for deletion only on the final call, and only
                                // if no table in it still holds data after the clear.
                                var hasData = access.DoExistingTablesHaveData();

                                _logger.Trace($"Synchronize object: {typeof(T)}\tHasData {hasData}");

                                if (final && !hasData)
                                {
                                    var entry = new LocalDatabaseEntry();
                                    entry.SetUserId(id);
                                    entry.SetCacheFile(localCache);
                                    localDatabaseIds.Add(entry);
                                }
                            }
                        }, GetLockRecordId(configuration, id));
                    }

                    if (_lastExceptionObjects.Count > 0)
                    {
                        _logger.Debug(string.Format("Export lastExceptionMatters <{0}>", _lastExceptionObjects.Count));
                        exportObjects.AddRange(_lastExceptionObjects);
                    }
                    // Set only after the merge, so an exception raised while reading the local
                    // caches leaves it false.
                    retryAppended = true;

                    if (exportObjects.Count > 0)
                    {
                        var rels = new List<Dictionary<string, object>>();
                        foreach (var o in exportObjects)
                        {
                            rels.Add((Dictionary<string, object>)o.AsDictionary());
                        }
                        // All collected records go to the central database in a single bulk
                        // insert.
                        DbAccessFactory.Create(configuration, typeof(T), DbCommon.CENTRAL_STORAGE_DATABASE, true, true).BulkInsert(rels);
                    }
                    // The retry list is emptied only after the insert has returned.
                    _lastExceptionObjects.Clear();

                    if (final && localDatabaseIds.Count > 0)
                    {
                        foreach (var entry in localDatabaseIds)
                        {
                            try
                            {
                                // A failed deletion is logged and skipped, so the remaining files
                                // are still processed and the failure counter is still reset.
                                CacheCleaner.CleanupNamedCacheFiles(entry.GetCacheFile(), entry.GetUserId(), false);
                                _logger.Warn("Deleted local database file for {0}", entry.GetCacheFile());
                            }
                            catch (Exception ex)
                            {
                                _logger.Warn("Deleting local database file for {0} failed with message {1}", entry.GetCacheFile(), ex.Message);
                            }
                        }
                    }

                    Interlocked.Exchange(ref _exceptionCounter, 0);
                }
                catch (Exception ex)
                {
                    // Example: 3 retried records plus 5 new ones fail at the bulk insert;
                    // retryAppended is true, so the retry list becomes those 8 records and the
                    // counter rises by one.
                    Interlocked.Increment(ref _exceptionCounter);
                    // Replaces rather than adds: exportObjects holds the previous retry list
                    // (appended here if not yet done), so the retry set never holds duplicates.
                    if (!retryAppended)
                    {
                        exportObjects.AddRange(_lastExceptionObjects);
                    }
                    _lastExceptionObjects.Clear();
                    _lastExceptionObjects.AddRange(exportObjects);

                    _logger.Warn(
                        "Synchronisation for {0} objects failed with message {1}, they will be synchronised during the next synchronisation",
                        exportObjects.Count, ex.Message);

                    // A failure on a non-final call is only logged. The final call rethrows, so
                    // its caller learns that data did not reach central storage.
                    if (final)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Gets all objects from the central storage using constraints
        /// </summary>
        /// <param name="configuration">Current Configuration</param>
        /// <param name="constraints">constraints to use</param>
        /// <returns></returns>
        public static IEnumerable<T> GetObjectsFromCentralStorage(Configuration configuration, List<DbConstraint> constraints)
        {
            ThrowIf.Argument.IsNull(configuration, "configuration");
            ThrowIf.Argument.IsEmpty(constraints, "constraints");

            var access = DbAccessFactory.Create(configuration, typeof(T), DbCommon.CENTRAL_STORAGE_DATABASE, true, true);
            return access.GetObjectsDeferred<T>(constraints, null, false, -1);
        }

        /// <summary>
        /// Deletes all given objects from the central storage using the specified constraints
        /// </summary>
        /// <param name="configuration">Current Configuration</param>
        /// <param name="constraints">constraints to use</param>
        /// <param name="userId"></param>
        public static void DeleteObjectsFromCentralStorage(Configuration configuration, List<DbConstraint> constraints, string userId)
        {
            ThrowIf.Argument.IsNull(configuration, "configuration");
            ThrowIf.Argument.IsEmpty(constraints, nameof(constraints));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));

            // Deletes the matching rows from the user's local cache, if its file exists, and from
            // central storage, all under the same per-user mutex as the sync.
            MutexLocker.LockAndExecute(() =>
            {
                var localCache = configuration.StorageContext.Database.GetCentralisedObjectCacheLocation(configuration.ApplicationName,
                    userId);

                if (File.Exists(localCache))
                {
                    var access = DbAccessFactory.Create(configuration, typeof(T), userId, true, false);

                    access.Delete(constraints);
                }

                var tsAccess = DbAccessFactory.Create(configuration, typeof(T), DbCommon.CENTRAL_STORAGE_DATABASE, true, true);
                tsAccess.Delete(constraints);
            },
                GetLockRecordId(configuration, userId));
        }

        private static string GetLockRecordId(Configuration configuration, string id)
        {
            // With application name "App" and id "u1" the key is
            // "Synchronize_InternalMatter_Appu1".
            return "Synchronize_InternalMatter_" + configuration.ApplicationName + id;
        }

        /// <summary>
        /// Pairs a user id with its cache file path, so the final call can delete that file once
        /// the central insert has succeeded.
        /// </summary>
        private sealed class LocalDatabaseEntry
        {
            private string _userId;
            private string _cacheFile;

            public string GetUserId()
            {
                return _userId;
            }

            public void SetUserId(string value)
            {
                _userId = value;
            }

            public string GetCacheFile()
            {
                return _cacheFile;
            }

            public void SetCacheFile(string value)
            {
                _cacheFile = value;
            }
        }
    }
}
