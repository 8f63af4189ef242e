/*
 * Records per-document entries, saving them one at a time and later moving them in batches into a
 * shared database. WriteDocumentRecord saves one record through its own Save, under a per-user
 * named lock when several servers migrate. SendDocumentRecords drains each listed user's cache
 * file under the same lock id and adds records left from earlier failed sends, then bulk-inserts
 * them all. A static pending list carries failed batches to the next call, and a static failure
 * counter stops all sends once it passes 10.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NLog;
using mireza.Common;
using mireza.Migration.Core.CustomExceptions;

namespace mireza.Migration.Core
{
    public class DocumentRecordManager
    {
        /// <summary>
        /// This counter is shared by all calls and threads. It changes only through Interlocked and
        /// is reset to 0 by a successful send.
        /// </summary>
        private static int consecutiveFailures;

        private static readonly Logger logger = LogManager.GetLogger(StringDecoder.alt(-1720730931));
        private static readonly object syncRoot = new object();

        /// <summary>
        /// Holds records whose bulk insert failed. They were already cleared from the user caches,
        /// so this list is their only copy until a later send succeeds.
        /// </summary>
        private static readonly List<InternalDocumentRecord> pendingRecords = new List<InternalDocumentRecord>();

        public static void CheckCreateInternalDocumentRecordSchema(Configuration configuration)
        {
            if (configuration.RecordDocumentIds)
            {
                logger.Debug(StringDecoder.alt(-1720730975), typeof(InternalDocumentRecord));
                var dbaccess = DbAccessFactory.Create(configuration, typeof(InternalDocumentRecord), true, true, false);
                dbaccess.CheckSchema();
            }
        }
        public static void WriteDocumentRecord(Configuration configuration, InternalDocumentRecord record)
        {
            if (configuration.MultiServerMigration)
            {
                MutexLocker.LockAndExecute(() => record.Save(true), GetLockObjectId(configuration, record.UserId));
            }
            else
            {
                record.Save(true);
            }
        }
        /// <summary>
        /// Built from a decoded prefix, the application name and the user id, so
        /// WriteDocumentRecord and SendDocumentRecords lock on the same name for a given user.
        /// </summary>
        static string GetLockObjectId(Configuration o, string user)
        {
            return StringDecoder.alt(-1720731008) + o.ApplicationName + user;
        }
        public static void SendDocumentRecords(Configuration configuration, IEnumerable<string> userIds, bool final = false)
        {
            // Checked before any work: after 11 failures in a row the counter is 11, and every
            // further call throws SynchronizeException.
            if (consecutiveFailures > 10)
            {
                throw new SynchronizeException();
            }

            lock (syncRoot)
            {
                List<InternalDocumentRecord> records = new List<InternalDocumentRecord>();
                bool pendingMerged = false;
                try
                {
                    List<string> cacheFilesToDelete = new List<string>();
                    foreach (string userId in userIds)
                    {
                        MutexLocker.LockAndExecute(() =>
                        {
                            string documentRecordCacheLocation = configuration.StorageContext.Database.GetDocumentRecordCacheLocation(configuration.ApplicationName, userId);
                            if (File.Exists(documentRecordCacheLocation))
                            {
                                IDbAccess dbAccess = DbAccessFactory.Create(configuration, typeof(InternalDocumentRecord), userId, true, false);
                                records.AddRange(dbAccess.GetObjects<InternalDocumentRecord>());
                                // The cache is emptied right after reading, so from here these
                                // records exist only in the local list; the catch block moves them
                                // to pendingRecords if the insert fails.
                                dbAccess.Clear();
                                // Cache files are scheduled for deletion only on the final call,
                                // and are deleted only after the insert succeeds.
                                if (final)
                                {
                                    cacheFilesToDelete.Add(documentRecordCacheLocation);
                                }
                            }
                        }, GetLockObjectId(configuration, userId));
                    }

                    if (pendingRecords.Count > 0)
                    {
                        logger.Debug(StringDecoder.alt(-1720738150), pendingRecords.Count);
                        records.AddRange(pendingRecords);
                        pendingMerged = true;
                    }

                    if (records.Count > 0)
                    {
                        
                        var insertdictionary = records.Select(o => (Dictionary<string, object>)o.AsDictionary()).ToList();
                        // All users' records go into one insert against a store opened with a
                        // decoded name instead of a user id.
                        IDbAccess dbAccess2 = DbAccessFactory.Create(configuration, typeof(InternalDocumentRecord), StringDecoder.alt(-1720745420), true, true, false);
                        dbAccess2.BulkInsert(insertdictionary);
                    }

                    // Any pending records were part of the insert that just succeeded, so emptying
                    // the list here drops nothing unsaved.
                    pendingRecords.Clear();

                    if (final && cacheFilesToDelete.Count > 0)
                    {
                        foreach (string cacheFile in cacheFilesToDelete)
                        {
                            try
                            {
                                // Connection pools are cleared before each delete. A failed delete
                                // is only logged and does not fail the send.
                                DatabaseCreator.SQLiteClearAllPools();
                                File.Delete(cacheFile);
                                logger.Warn(StringDecoder.alt(-1720732312), cacheFile);
                            }
                            catch (Exception ex)
                            {
                                logger.Warn(StringDecoder.alt(-1720732370), cacheFile, ex.Message);
                            }
                        }
                    }

                    Interlocked.Exchange(ref consecutiveFailures, 0);
                }
                catch (Exception ex)
                {
                    Interlocked.Increment(ref consecutiveFailures);
                    // The whole batch is kept for the next call; earlier pending records are
                    // replaced only when the batch already holds them. Only the final call
                    // rethrows; earlier calls swallow the error.
                    if (pendingMerged)
                    {
                        pendingRecords.Clear();
                    }
                    pendingRecords.AddRange(records);
                    logger.Warn(StringDecoder.alt(-1720732196), records.Count, ex.Message);
                    if (final)
                    {
                        throw;
                    }
                }
            }
        }
    }
}
