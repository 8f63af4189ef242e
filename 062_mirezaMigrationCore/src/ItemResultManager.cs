using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using mireza.Common;
using mireza.Common.DI;
using mireza.Migration.Core.FailedItems;
using Newtonsoft.Json;
using NLog;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Contains method to help manage ItemResult objects.
    /// </summary>
    public static class ItemResultManager
    {
        private static readonly Logger logger = LogManager.GetLogger("mireza.Migration.Core.ItemResultManager");
        private static readonly object itemResultCacheMonitor = new object();
        private static int itemResultCacheErrorCount;
        private static readonly List<ItemResultExportFailure> itemResultExportCache = new List<ItemResultExportFailure>();
        private static readonly List<ItemResultImportFailure> itemResultImportCache = new List<ItemResultImportFailure>();
        private static IFailedItemsProvider failedItemsProvider;

        /// <summary>
        /// Saves ItemResult object to database, under a lock for multi-server migrations.
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="dbAccess">Database connection.</param>
        /// <param name="result">Item result to save.</param>
        /// <returns>True if successful otherwise false.</returns>
        public static bool SaveItemResultCache(Configuration configuration, IDbAccess dbAccess, ItemResult result)
        {
            //skip over logic if not a Multiserver migration. Use simple database save method.
            if (configuration.MultiServerMigration || MigrationModeResolver.IsMaasMigrationMode)
            {
                // The lock name is built per application and user, so workers on other servers
                // saving the same user's results take turns while different users run in parallel.
                string lockName = GetItemResultLockName(configuration, result.UserId);
                return MutexLocker.LockAndExecute(() => dbAccess.Save(result), lockName);
            }
            else
            {
                return dbAccess.Save(result);
            }
        }

        /// <summary>
        /// Used both when saving and when draining the cache files, so writers and the loader share
        /// one lock per user. Both callers must build the name the same way.
        /// </summary>
        private static string GetItemResultLockName(Configuration configuration, string userId)
        {
            return "Migration_ItemResultLock_" + configuration.ApplicationName + userId;
        }

        /// <summary>
        /// Sends the users' export and import failure caches to the combined ItemResult store. Items
        /// that could not be sent stay in memory and go with the next call; on the final call a
        /// failure throws. After more than 10 failed passes in a row every call throws until one succeeds.
        /// </summary>
        public static void SendItemResultCache(Configuration configuration, IEnumerable<string> userIds, bool final = false)
        {
            if (itemResultCacheErrorCount > 10)
            {
                throw new CustomExceptions.SynchronizeException();
            }

            lock (itemResultCacheMonitor)
            {
                var userIdList = userIds.ToList();
                // On failure the returned list holds the unsent items (the cache's own included), so
                // the cache is replaced by it; on success it is empty.
                var unsentExports = LoadItemResultsModeInternal<ItemResultExportFailure, ItemResultExport>(configuration, userIdList, itemResultExportCache, final);
                itemResultExportCache.Clear();
                itemResultExportCache.AddRange(unsentExports);
                var unsentImports = LoadItemResultsModeInternal<ItemResultImportFailure, ItemResultImport>(configuration, userIdList, itemResultImportCache, final);
                itemResultImportCache.Clear();
                itemResultImportCache.AddRange(unsentImports);
            }
        }

        /// <summary>
        /// Drains each user's failure cache into the combined ItemResult store, then appends any
        /// items left over from an earlier failed attempt. Returns an empty list on success. On
        /// error it either throws or returns every gathered item, so the caller can pass them back
        /// in as remainingItems.
        /// </summary>
        private static List<T> LoadItemResultsModeInternal<T, U>(Configuration configuration, IEnumerable<string> userIds, List<T> remainingItems, bool throwException)
            where T : ItemResult, new()
        {
            var type = typeof(T);
            var items = new List<T>();
            try
            {
                //Load files in order we received them from each machine.
                foreach (var userId in userIds)
                {
                    // Load and clear happen under the same per-user lock as saves, so no result
                    // written between reading and clearing is lost.
                    MutexLocker.LockAndExecute(() =>
                    {
                        //atomic load all items in file into memory and then clear it.
                        if (File.Exists(configuration.StorageContext.Database.GetItemResultFailureCacheLocation(configuration.ApplicationName, userId)))
                        {
                            var dbAccess = DbAccessFactory.Create(configuration, type, userId, true, false);
                            items.AddRange(dbAccess.GetObjects<T>());
                            // The file is cleared only after its objects are copied into memory.
                            // If a later step fails, those items exist only in the returned list.
                            dbAccess.Clear();
                        }
                    }, GetItemResultLockName(configuration, userId));
                }

                //Apend remaining items to the end of the list of loaded objects.
                if (remainingItems.Count > 0)
                {
                    logger.Debug("Appending {0} remaining {1} to list.", remainingItems.Count, type.Name);
                    // Leftovers go after the freshly loaded files, so earlier failures are written
                    // after newer ones in the same batch.
                    items.AddRange(remainingItems);
                }

                //log failed items to files. Needed for migration/export may contain a lot given number of items and number of retries.
                if (items.Count > 0)
                {
                    logger.Debug("Saving {0} ItemResult objects for {1}.", items.Count, type.Name);
                    var dbAccess = DbAccessFactory.Create(configuration,
                        typeof(U),
                        "ItemResult",
                        true,
                        true);

                    //convert items to list of dictionary for easy serialziation
                    var dictItems = new List<Dictionary<string, object>>();
                    // Each item becomes a dictionary so the whole batch can go in one bulk insert
                    // instead of one save per row.
                    foreach (var itm in items)
                    {
                        dictItems.Add((Dictionary<string, object>)itm.AsDictionary());
                    }

                    //bulk insert list
                    dbAccess.BulkInsert(dictItems);

                    // save failed items to DB | items may be null
                    GetFailedItemsProvider().FromSqlite(configuration, items
                                                                            .Where(o => o?.FailedItem != null)
                                                                            .Select(o => o.FailedItem)
                                                                            .ToList());

                    logger.Debug("Finished saving ItemResult objects.");
                }

                //clear the remaining items cache
                remainingItems.Clear();

                // A full pass succeeded, so the consecutive error count resets to zero.
                Interlocked.Exchange(ref itemResultCacheErrorCount, 0);
            }
            catch (Exception ex)
            {
                // Counts consecutive failures across calls. Interlocked keeps the count right when
                // several threads drain caches at once.
                Interlocked.Increment(ref itemResultCacheErrorCount);
                logger.Warn(ex, "Error trying to log [{0}] ItemResult objects. Error:{1}", items.Count, ex.Message);
                // throw exception so file only processed again once cache is cleared. Prevents recurring duplicates.
                if (throwException)
                {
                    // Keep the gathered items in remainingItems so the next call stores them.
                    remainingItems.AddRange(items.Except(remainingItems).ToList());
                    throw;
                }
                else
                {
                    // Hands the gathered items back without clearing remainingItems. The caller
                    // owns retrying them on the next call.
                    return items;
                }
            }
            return new List<T>();
        }

        // must be singleton for checking local grpc address!
        private static IFailedItemsProvider GetFailedItemsProvider()
        {
            // Resolved once and then reused for the life of the process. The lazy assignment is
            // not locked, so two first callers may each resolve it.
            return failedItemsProvider ?? (failedItemsProvider = DIProvider.Resolve<IFailedItemsProvider>());
        }
    }
}
