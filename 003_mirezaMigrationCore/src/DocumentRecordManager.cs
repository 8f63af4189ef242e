/*
 * Moves document-ID records from per-user cache files into one bulk insert and keeps a retry list
 * for batches that fail. WriteDocumentRecord saves one record, under a per-user named mutex when
 * MultiServerMigration is set. SendDocumentRecords takes that same mutex for each user while it
 * reads and clears the user's cache, so a save and a drain of one user's cache do not overlap.
 * SendDocumentRecords runs under a static lock, appends the previous failures to the fresh
 * records, bulk-inserts everything, and on a final call deletes the drained cache files. A static
 * count of consecutive failures makes every call throw SynchronizeException once it passes 10.
 */
using mireza.Common;
using mireza.Common.Database;
using mireza.Migration.Core.CustomExceptions;
using NLog;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Threading;

namespace mireza.Migration.Core
{
    public class DocumentRecordManager
    {
        private static readonly Logger _logger = LogManager.GetLogger("DocumentRecordManager");
        /// <summary>
        /// Serializes SendDocumentRecords so the shared retry list and the cache draining are never
        /// run by two threads of this process at once.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Consecutive failed sends. It is incremented in the catch, reset to 0 only after a send
        /// completes, and checked before the lock is taken.
        /// </summary>
        private static int syncErrorCounter;

        /// <summary>
        /// Records of the last failed batch, added to the next send; they are only read and changed
        /// inside _lock.
        /// </summary>
        private static readonly List<InternalDocumentRecord> retryRecords = new List<InternalDocumentRecord>();

        public static void CheckCreateInternalDocumentRecordSchema(Configuration configuration)
        {
            // Does nothing unless document IDs are being recorded.
            if (configuration.RecordDocumentIds)
            {
                _logger.Debug(string.Format("{0} Schema check", typeof(InternalDocumentRecord)));
                DbAccessFactory.Create(configuration, typeof(InternalDocumentRecord), true, true).CheckSchema();
            }
        }

        public static void WriteDocumentRecord(Configuration configuration, InternalDocumentRecord record)
        {
            // The mutex name depends on application and user, so saves for different users never
            // wait on each other.
            if (configuration.MultiServerMigration)
            {
                MutexLocker.LockAndExecute(() => record.Save(true), Mutexid(configuration, record.UserId));
            }
            else
            {
                record.Save(true);
            }
        }

        /// <summary>
        /// For example, application "App" and user "u1" give "DocumentRecordManagerAppu1": one
        /// mutex per user and application.
        /// </summary>
        private static string Mutexid(Configuration configuration, string userId) => "DocumentRecordManager" + configuration.ApplicationName + userId;

        public static void SendDocumentRecords(Configuration configuration, IEnumerable<string> userIds, bool final = false)
        {
            // The counter only returns to 0 after a completed send, so from the 11th straight
            // failure on, every call throws here without touching caches or retries.
            if (syncErrorCounter > 10)
            {
                throw new SynchronizeException();
            }
            lock (_lock)
            {
                // Holds this call's drained records followed by any retries; if the send fails,
                // this whole list becomes the new retry list.
                List<InternalDocumentRecord> records = new List<InternalDocumentRecord>();
                // Tells the catch whether records already contains the old retry items.
                bool retryMerged = false;

                try
                {

                    // Files are collected only on a final call and deleted only after the bulk
                    // insert and the retry clear have succeeded.
                    List<String> filesToDelete = new List<String>();

                    foreach (String userId in userIds)
                    {
                            // The mutex is taken for every user regardless of
                            // MultiServerMigration, unlike in WriteDocumentRecord.
                            MutexLocker.LockAndExecute(() =>
                            {
                                String filename = configuration.StorageContext.Database.GetDocumentRecordCacheLocation(configuration.ApplicationName, userId);
                                // Users without a cache file add nothing.
                                if (File.Exists(filename))
                                {
                                    IDbAccess dbAccess = DbAccessFactory.Create(configuration, typeof(InternalDocumentRecord), userId, true, false);

                                    records.AddRange(dbAccess.GetObjects<InternalDocumentRecord>((Dictionary<string, object>)null, null));

                                    // Cleared right after reading so the next call does not send
                                    // the same records again; from here on these records exist
                                    // only in memory.
                                    dbAccess.Clear();

                                    if (final)
                                    {
                                        filesToDelete.Add(filename);
                                    }
                                }

                            }, Mutexid(configuration, userId));
                    }

                    // For example, 5 drained records plus 3 retries give a batch of 8.
                    if (retryRecords.Count > 0)
                    {
                        _logger.Debug($"Document-Id-Store. Retry {retryRecords.Count} items.");
                        records.AddRange(retryRecords);
                        retryMerged = true;
                    }

                    if (records.Count > 0)
                    {
                        var rows = new List<Dictionary<string, object>>();
                        foreach (var item in records)
                        {
                            rows.Add((Dictionary<string, object>)item.AsDictionary());
                        }
                        // One insert for the whole batch; if it throws, all of it, fresh and
                        // retried, goes to the catch.
                        DbAccessFactory.Create(configuration, typeof(InternalDocumentRecord), "tobulkinsert", true, true).BulkInsert(rows);
                    }
                    // Reached only when the insert succeeded or nothing was pending, so retries
                    // are dropped only after they have been sent.
                    retryRecords.Clear();

                    if (final && filesToDelete.Count > 0)
                    {
                        foreach (String filename in filesToDelete)
                        {
                            try
                            {
                                // Pooled SQLite connections can keep the file open, which would
                                // make the delete fail.
                                SQLiteConnection.ClearAllPools();
                                File.Delete(filename);
                                _logger.Warn("Delete DocumentStore DB file", filename);
                            }
                            catch (Exception ex)
                            {
                                // A failed delete is logged and skipped and does not fail the
                                // send.
                                _logger.Warn("Could not delete DocumentStore DB file  {0} because {1}", filename, ex.Message);
                            }
                        }
                    }


                    Interlocked.Exchange(ref syncErrorCounter, 0);
                }
                catch (Exception ex)
                {
                    List<InternalDocumentRecord> failedRecords = records;
                    _logger.Warn("Document-Id-Store. Write failed for {0} items because {1}", failedRecords.Count, ex.Message);
                    Interlocked.Increment(ref syncErrorCounter);
                    // The retry list becomes the whole failed batch; when that batch already holds
                    // the earlier retry items they are replaced, so nothing is counted twice.
                    if (retryMerged)
                    {
                        retryRecords.Clear();
                    }
                    retryRecords.AddRange(failedRecords);
                    // A final call has no later call to retry, so the failure is rethrown;
                    // otherwise it is swallowed and the batch is sent again on the next call.
                    if (final)
                    {
                        throw;
                    }
                }
            }
        }
    }
}
