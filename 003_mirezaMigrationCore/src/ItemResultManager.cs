/*
 * Saves per-user item result records and later moves the failure records held in local stores and
 * in memory into a shared database in bulk. When the migration runs on several servers, a save is
 * wrapped in a named mutex keyed by application name and user id. SendItemResultCache runs two
 * passes under one process-wide lock: export failures first, then import failures. Each pass
 * collects records from the users' local files and from its in-memory cache, bulk inserts them,
 * and returns whatever it could not send, which then becomes the new cache content. A static
 * counter of failed passes is reset by any successful pass, and once it passes 10 the next send
 * throws before it tries anything.
 */
namespace mireza.Migration.Core
{
    using mireza.Common;
    using mireza.Common.Database;
    using mireza.Migration.Core.CustomExceptions;
    using NLog;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;

    public class ItemResultManager
    {

        private static readonly Logger logger = LogManager.GetLogger("*");
        /// <summary>
        /// Serializes SendItemResultCache callers within this process, so the two static caches are
        /// read, cleared and refilled by one caller at a time.
        /// </summary>
        private static readonly object _syncer = new object();
        /// <summary>
        /// Holds export failure records whose bulk insert failed on a non-final send; they are
        /// added to the next export pass.
        /// </summary>
        private static readonly List<ItemResultExportFailure> itemResultExportFailureCache = new List<ItemResultExportFailure>();
        private static readonly List<ItemResultImportFailure> itemResultImportFailureCache = new List<ItemResultImportFailure>();

        /// <summary>
        /// Shared by both record types. Each failed pass adds one and each successful pass resets
        /// it to 0, so a failing export pass followed by a successful import pass leaves it at 0.
        /// </summary>
        private static int sendFailureCount = 0;

        /// <summary>
        /// Returns whatever Save returns. In multi-server mode the save waits with no timeout for
        /// the same lock id that the send path takes while it reads and clears that user's file, so
        /// the two do not interleave across processes.
        /// </summary>
        public static bool SaveItemResultCache(Configuration configuration, IDbAccess dbAccess, ItemResult result)
        {
            IDbAccess localDbAccess = dbAccess;
            ItemResult localResult = result;
            if (configuration.MultiServerMigration)
            {
                return MutexLocker.LockAndExecute(() => localDbAccess.Save(localResult), GetItemResultLockId(configuration, localResult.UserId), Timeout.Infinite);
            }
            else
            {
                return localDbAccess.Save(localResult);
            }
        }

        /// <summary>
        /// Example: application "Mig" and user "u1" give "itemresult_Mig1"-style ids such as
        /// "itemresult_Migu1"; the parts are joined with no separator.
        /// </summary>
        private static string GetItemResultLockId(Configuration configuration, string userId)
        {
            return "itemresult_" + configuration.ApplicationName + userId;
        }

        public static void SendItemResultCache(Configuration configuration, IEnumerable<string> userIds, bool final = false)
        {
            // If every call fails both passes, the count reaches 12 after the sixth call, so the
            // seventh call throws here without sending.
            if (sendFailureCount > 10)
            {
                //throw exception on failure
                throw new SynchronizeException();
            }
            lock (_syncer)
            {
                // Each cache is cleared only after its send has read it, so failures still held
                // from the last attempt are added to that send.
                List<ItemResultExportFailure> unsentExportFailures = SendItemResultCacheToDatabase<ItemResultExportFailure, ItemResultExport>(configuration, userIds, itemResultExportFailureCache, final);
                itemResultExportFailureCache.Clear();
                itemResultExportFailureCache.AddRange(unsentExportFailures);
                List<ItemResultImportFailure> unsentImportFailures = SendItemResultCacheToDatabase<ItemResultImportFailure, ItemResultImport>(configuration, userIds, itemResultImportFailureCache, final);
                itemResultImportFailureCache.Clear();
                itemResultImportFailureCache.AddRange(unsentImportFailures);
            }
        }

        /// <summary>
        /// T is the failure record type read from each user's local store, and U selects the shared
        /// target database. throwOnError is the caller's final flag. Returns an empty list on
        /// success, or on a non-final failure the records gathered so far, so the caller can cache
        /// them.
        /// </summary>
        private static List<T> SendItemResultCacheToDatabase<T, U>(Configuration configuration, IEnumerable<string> userIds, List<T> itemResultFailureCache, bool throwOnError) where T : ItemResult, new()
        {
            Type itemResultType = typeof(T);
            // Gathers everything for the single bulk insert. After a failure, the same list is the
            // set of unsent records.
            List<T> savedItemResults = new List<T>();
            try
            {
                foreach (string userId in userIds)
                {
                    string userIdLocal = userId;
                    // Reading and clearing a user's file happens under that user's lock. Users
                    // whose failure file does not exist are skipped.
                    MutexLocker.LockAndExecute(() =>
                    {
                        if (File.Exists(configuration.StorageContext.Database.GetItemResultFailureCacheLocation(configuration.ApplicationName, userIdLocal)))
                        {
                            IDbAccess localDbAccess = DbAccessFactory.Create(configuration, itemResultType, userIdLocal, true, false);
                            savedItemResults.AddRange(localDbAccess.GetObjects<T>());
                            // The local file is cleared as soon as it is read, before the bulk
                            // insert runs. If the insert then fails, these records are returned, or
                            // written back to the user's file on the final send.
                            localDbAccess.Clear();
                        }
                    }, GetItemResultLockId(configuration, userId), Timeout.Infinite);
                }
                if (itemResultFailureCache.Count > 0)
                {
                    logger.Debug("Local itemresult failures: {0} of type: {1}", itemResultFailureCache.Count, itemResultType.Name);
                    // In-memory records go after the file records, so a retry sends them together
                    // with any new file records.
                    savedItemResults.AddRange(itemResultFailureCache);
                }
                if (savedItemResults.Count > 0)
                {
                    logger.Debug("Saving itemresult failures: {0} of type: {1}", savedItemResults.Count, itemResultType.Name);
                    // A null user id is passed here, unlike the per-user stores, so the target is
                    // shared across users.
                    IDbAccess localDbAccess = DbAccessFactory.Create(configuration, typeof(U), null, true, true);
                    List<Dictionary<string, object>> itemResults = new List<Dictionary<string, object>>();
                    foreach (T itemResult in savedItemResults)
                    {
                        // Each record becomes one dictionary row for BulkInsert.
                        itemResults.Add(itemResult.AsDictionary());
                    }
                    localDbAccess.BulkInsert(itemResults);
                    logger.Debug("Saved itemresult failures");
                }
                // Clears the caller's static cache directly; the caller then clears it again and
                // adds the empty returned list.
                itemResultFailureCache.Clear();
                Interlocked.Exchange(ref sendFailureCount, 0);
            }
            catch (Exception ex)
            {
                Interlocked.Increment(ref sendFailureCount);
                logger.Warn("Unable to write itemresult failures: {0}, message: {1}", savedItemResults.Count, ex.Message);
                if (throwOnError)
                {
                    foreach (T savedItemResult in savedItemResults)
                    {
                        T unsentItemResult = savedItemResult;
                        // On the final send, each unsent record is saved back one at a time under
                        // its own user's lock, using the record's UserId. This includes records
                        // that came from the in-memory cache.
                        MutexLocker.LockAndExecute(() => DbAccessFactory.Create(configuration, itemResultType, unsentItemResult.UserId, true, false).Save(unsentItemResult), GetItemResultLockId(configuration, unsentItemResult.UserId), Timeout.Infinite);
                    }
                    // This clear matters because the rethrow skips the caller's Clear and
                    // AddRange, and the records are now back on disk.
                    itemResultFailureCache.Clear();
                    throw;
                }
                else
                {
                    // Returned records go back into the static cache, so the next send retries
                    // them.
                    return savedItemResults;
                }
            }
            return new List<T>();
        }
    }
}
