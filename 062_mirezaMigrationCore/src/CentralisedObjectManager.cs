/*
 * Moves records of type T between per-user local cache databases and a central store opened under
 * the global object user id. WriteObject saves a record locally, under a named mutex per
 * application and user when migration runs across servers. SendObjectsToCentralStorage drains each
 * user's cache, merges objects left over from earlier failed sends, bulk-inserts them centrally
 * and, on a final pass, deletes cache files left empty. GetObjectsFromCentralStorage reads with
 * the global id when migration is multi-server and otherwise with the given user id.
 * DeleteObjectsFromCentralStorage removes matches from both stores. The static state is shared per
 * closed type T.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using mireza.Common;
using mireza.Common.Database;
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core.CustomExceptions;
using NLog;

namespace mireza.Migration.Core;

public class CentralisedObjectManager<T> where T : InternalBase, new()
{
    private static readonly Logger _logger = LogManager.GetLogger(nameof(CentralisedObjectManager<T>));
    private static readonly object _syncLock = new();
    /// <summary>
    /// Objects whose last send failed; they are carried into the next send so that nothing drained
    /// from a cache is lost, and they are only touched inside _syncLock.
    /// </summary>
    private static readonly List<T> _cachedCloudObjects = new();
    /// <summary>
    /// Consecutive failed sends, reset to 0 after a successful send; once it passes 10 (from the
    /// 11th failure on), each call throws before doing any work.
    /// </summary>
    private static int _failedSendCount;

    public static void WriteObject(Configuration configuration, T record)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        ThrowIf.Argument.IsNull(record, nameof(record));

        if (configuration.MultiServerMigration)
        {
            // Same lock name as sends and deletes use for this user, so a save cannot interleave
            // with that user's cache being drained.
            MutexLocker.LockAndExecute(() => record.Save(true), GetLockName(configuration, record.UserId));
        }
        else
        {
            record.Save(true);
        }
    }
    public static void SendObjectsToCentralStorage(Configuration configuration, IEnumerable<string> userIds,
        bool final = false)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        ThrowIf.Argument.IsNull(userIds, nameof(userIds));

        if (_failedSendCount > 10)
        {
            throw new SynchronizeException();
        }
        // Serialises sends for this T so one caller at a time reads and rewrites
        // _cachedCloudObjects.
        lock (_syncLock)
        {
            var exportableCloudObjects = new List<T>();
            // Tells the catch block whether _cachedCloudObjects is already inside
            // exportableCloudObjects, so the pending objects are not added twice.
            var retryAppended = false;
            try
            {
                var cleanupList = new List<(string userId, string fileName)>();
                foreach (var userId in userIds)
                {
                    MutexLocker.LockAndExecute(() =>
                    {
                        var cacheLocation =
                            configuration.StorageContext.Database.GetCentralisedObjectCacheLocation(
                                configuration.ApplicationName, userId);
                        if (File.Exists(cacheLocation))
                        {
                            var cachedObjectAccess = DbAccessFactory.Create(configuration, typeof(T), userId, true, false, false);
                            // Every cached object is read and then the cache is cleared, so from
                            // here these objects live only in exportableCloudObjects until the
                            // insert succeeds or they are stashed for retry.
                            exportableCloudObjects.AddRange(cachedObjectAccess.GetObjects<T>((Dictionary<string, object>)null));
                            cachedObjectAccess.Clear();
                            var hasData = cachedObjectAccess.DoExistingTablesHaveData();
                            _logger.Trace("CacheContainsData: {Type}={HasData}", typeof(T), hasData);
                            // A cache file is queued for deletion only on a final pass and only
                            // when its tables hold nothing after clearing.
                            if (final && !hasData)
                            {
                                cleanupList.Add((userId, cacheLocation));
                            }
                        }
                    }, GetLockName(configuration, userId));
                }

                if (_cachedCloudObjects.Count > 0)
                {
                    _logger.Debug("Adding {Count} cached objects to export", _cachedCloudObjects.Count);
                    exportableCloudObjects.AddRange(_cachedCloudObjects);
                }
                // Set after the merge; if anything below throws, the catch block must not append
                // the pending objects again.
                retryAppended = true;

                if (exportableCloudObjects.Count > 0)
                {
                    // One bulk insert under the global object user id carries every user's
                    // objects; it is skipped when nothing was gathered.
                    var centralDb = DbAccessFactory.Create(configuration, typeof(T),
                        InternalGlobalSettings.GlobalObjectUserId, true, true, false);
                    centralDb.BulkInsert(exportableCloudObjects.Select(o => o.AsDictionary()).ToList());
                }

                // Cleared only once the insert has succeeded.
                _cachedCloudObjects.Clear();
                if (final && cleanupList.Count > 0)
                {
                    // This will clean up the files that were used to store the cache at the end of each cycle
                    foreach (var item in cleanupList)
                    {
                        try
                        {
                            // Each cleanup failure is logged and skipped so the remaining files
                            // are still processed.
                            CacheCleaner.CleanupNamedCacheFiles(item.fileName, item.userId, false);
                            _logger.Warn("Database {UserId} SYNCHRONIZED local db records have been deleted", item.fileName);
                        }
                        catch (Exception ex)
                        {
                            _logger.Warn(ex, "Database {UserId} SYNCHRONIZED cleanup failed with {Exception}", item.fileName,
                                ex.Message);
                            // Swallow the exception since its not really fatal
                        }
                    }
                }

                Interlocked.Exchange(ref _failedSendCount, 0);
            }
            catch (Exception ex)
            {
                // Example: caches gave 5 objects and 3 were pending; if the insert throws,
                // retryAppended is true and all 8 become the pending list. A failure before the
                // merge appends the 3 here instead.
                Interlocked.Increment(ref _failedSendCount);
                if (!retryAppended)
                {
                    exportableCloudObjects.AddRange(_cachedCloudObjects);
                }
                _cachedCloudObjects.Clear();
                _cachedCloudObjects.AddRange(exportableCloudObjects);
                _logger.Warn("A failure has occured writing {Count} cached objects", exportableCloudObjects.Count, ex.Message);
                // Only a final pass rethrows; otherwise the objects wait for the next call.
                if (final)
                {
                    throw;
                }
            }
        }
    }
    public static IEnumerable<T> GetObjectsFromCentralStorage(Configuration configuration,
        List<DbConstraint> constraints, string userId)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        ThrowIf.Argument.IsEmpty(constraints, nameof(constraints));
        if (configuration.MultiServerMigration)
        {
            userId = InternalGlobalSettings.GlobalObjectUserId;
        }

        var dbDictionaryAccess = DbAccessFactory.Create(configuration, typeof(T), userId, true, true, false);
        // Returns a deferred query, so the database is read only as the result is enumerated.
        return dbDictionaryAccess.GetObjectsDeferred<T>(constraints);
    }

    public static void DeleteObjectsFromCentralStorage(Configuration configuration,
        List<DbConstraint> constraints, string userId)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        ThrowIf.Argument.IsEmpty(constraints, nameof(constraints));
        ThrowIf.Argument.IsEmpty(userId, nameof(userId));

        // In this method we only allow explicit user level deletions
        MutexLocker.LockAndExecute(() =>
        {
            var cacheLocation =
                configuration.StorageContext.Database.GetCentralisedObjectCacheLocation(configuration.ApplicationName,
                    userId);
            if (File.Exists(cacheLocation))
            {
                var objectAccess = DbAccessFactory.Create(configuration, typeof(T), userId, true, false, false);
                objectAccess.Delete(constraints);
            }

            var dbDictionaryAccess = DbAccessFactory.Create(configuration, typeof(T), InternalGlobalSettings.GlobalObjectUserId, true, true, false);
            dbDictionaryAccess.Delete(constraints);
        }, GetLockName(configuration, userId));
    }

    private static string GetLockName(Configuration o, string t)
    {
        // Name is the literal prefix, then the application name, then the user id, so each
        // application and user pair gets its own mutex.
        return "Centralized" + o.ApplicationName + t;
    }
}
