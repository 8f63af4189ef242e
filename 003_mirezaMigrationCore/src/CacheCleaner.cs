/*
 * Deletes SQLite cache files and empties temporary directories. Errors are logged as warnings and
 * never reach the caller. CleanupNamedCacheFiles removes a cache file and its journal, optionally
 * through the default retry helper. CleanupTempFileDirectory deletes the files directly inside a
 * directory one by one, retrying each.
 */
using mireza.Common;
using NLog;
using System;
using System.Data.SQLite;
using System.IO;

namespace mireza.Migration.Core
{
    public class CacheCleaner
    {
        #region construction
        public CacheCleaner()
        {
        }
        #endregion
        private static readonly Logger log = LogManager.GetLogger(nameof(CacheCleaner));

        /// <summary>
        /// Get rid of SQLite named cache files
        /// </summary>
     
        public static void CleanupNamedCacheFiles(string location, string userId, bool useRetryExecuter = false)
        {
            string temp = location;

            try
            {
                // if possible, get sqlite to discard the file handle
                if (useRetryExecuter)
                {
                    RetryHelper.GetDefault().Execute(() =>
                    {
                        DeleteFile(temp);
                    }, "Deleting file: " + userId);
                }
                else
                {
                    DeleteFile(temp);
                }

            }
            catch (Exception e)
            {
                log.Warn("Failed to dispose of SQLite " + e.Message);
            }
        }

        /// <summary>
        /// The journal is deleted only when the main file exists. Pools are cleared first so open
        /// pooled connections do not block the delete.
        /// </summary>
        private static void DeleteFile(string temp)
        {
            if (File.Exists(temp))
            {
                SQLiteConnection.ClearAllPools();
                File.Delete(temp);
                File.Delete(temp + "-journal");
            }
        }

        /// <summary>
        /// Cleanup temp directory
        /// </summary>
        public static void CleanupTempFileDirectory(string directoryPath)
        {
            try
            {
                log.Debug("Cleaning up " + directoryPath);
                if (Directory.Exists(directoryPath))
                {

                    // GetFiles without a search option lists only top-level files, so
                    // subdirectories and their contents stay.
                    string[] files = Directory.GetFiles(directoryPath);
                    // One retry executer is built and reused for every file.
                    IRetryExecuter retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(5, 10, 1000 * 10));
                    foreach (string fileName in files)
                    {
                        // A failure on one file is logged and the loop moves on to the next.
                        try
                        {
                            if (File.Exists(fileName))
                            {
                                log.Debug("Deleting file " + fileName);
                                retryExecuter.Execute(() =>
                                {
                                    File.Delete(fileName);
                                }, "Deleting file " + fileName);
                            }
                        }
                        catch (Exception e)
                        {
                            log.Warn(e, $"trying to delete file {fileName}: {e.Message}");
                        }
                    }
                }
                else
                {
                    log.Debug("Attempted to cleanup directory but nothing exists @ " + directoryPath);
                }
            }
            catch (Exception e)
            {
                log.Warn(e, "Failed to perform cleanup of directory... " + e.Message + " Setup to attempt again later");
            }
        }
    }
}
