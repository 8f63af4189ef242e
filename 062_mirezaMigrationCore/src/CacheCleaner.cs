/*
 * Deletes cache and temporary files, logging any failure as a warning and never rethrowing it.
 * CleanupNamedCacheFiles removes one SQLite cache file and its companion file, optionally through
 * the default retry helper. CleanupTempFileDirectory deletes each top-level file in a folder,
 * retrying every deletion through its own executor.
 */
using mireza.Common;
using mireza.Migration.Core.Enums;
using NLog;
using System;
using System.IO;

namespace mireza.Migration.Core
{
    public class CacheCleaner
    {
        public CacheCleaner()
        {
        }

        private static readonly Logger _logger = LogManager.GetLogger("MigrationCore");

        /// <summary>
        /// userId only labels the retry operation and does not choose the file. Any exception that
        /// escapes, including one left after retries, is logged and dropped.
        /// </summary>
        public static void CleanupNamedCacheFiles(string location, string userId, bool useRetryExecuter = false)
        {
            try
            {
                if (useRetryExecuter)
                {
                    RetryHelper.GetDefault().
                    Execute(() => { CleanupFile(location); }, $"CleanupNamedCacheFiles {userId}", false, false);
                }
                else
                {
                    CleanupFile(location);
                }

            }
            catch (Exception ex)
            {
                _logger.Warn("An error occurred whilst attempting to delete the cache file. Message:{MESSAGE}", ex.Message);
            }
        }

        /// <summary>
        /// Acts only when the main file exists. SQLite pools are cleared first, then the file and
        /// the path with Constants.SQLITE_LOCKING_FILE_NAME appended are both removed. If the main
        /// file is absent, the companion file is left alone.
        /// </summary>
        private static void CleanupFile(string location)
        {
            if (File.Exists(location))
            {
                DatabaseCreator.SQLiteClearAllPools();
                SafeFileUtils.RemoveFileSafe(location);
                var journalLocation = location + Constants.SQLITE_LOCKING_FILE_NAME;
                SafeFileUtils.RemoveFileSafe(journalLocation);
            }
        }

        public static void CleanupTempFileDirectory(string directoryPath)
        {
            try
            {
                _logger.Debug("Cleaning temporary folder:{DIRECTORYPATH} of any left over file", directoryPath);

                if (Directory.Exists(directoryPath))
                {
                    // Directory.GetFiles lists only the top level, so subdirectories and their
                    // contents are kept.
                    var items = Directory.GetFiles(directoryPath);
                    RetryExecuterBase executer = new RetryExecuterBase(new RetryExecuterManualConfiguration(5, 10, 10000));

                    foreach (string item in items)
                    {
                        try
                        {
                            // Existence is checked again because a file may vanish between listing
                            // and deletion.
                            if (File.Exists(item))
                            {
                                _logger.Debug("Deleting:{ITEM}", item);
                                executer.Execute(() => { File.Delete(item); },
                                    $"DeleteFile {item}", false, false);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one file is logged and the loop continues with the
                            // next.
                            _logger.Warn(ex, "An error occurred whilst attempting to delete the file:{FILEPATH} from the temporary folder. Message:{MESSAGE}", item, ex.Message);
                        }
                    }
                }
                else
                {
                    _logger.Debug("Directory:{DIRECTORYPATH} did not exist", directoryPath);
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "An error occurred whilst attempting to clean the temporary file directory. Message:{MESSAGE}", ex.Message);
            }
        }
    }
}
