/*
 * Static helpers for local file work during a migration: listing files with retry, deciding
 * whether a document must be migrated again, renaming a file with its last write time, and testing
 * whether a file can be opened exclusively. The remigration checks take their limits and switches
 * from the configuration, and ForceRemigration combines them in a fixed order.
 */
using mireza.Common;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Directory = System.IO.Directory;
using File = System.IO.File;
using FileInfo = System.IO.FileInfo;
using Path = System.IO.Path;

namespace mireza.Migration.Core
{
    public class FileUtils
    {
        private static readonly Logger _log = LogManager.GetLogger("FileUtils");

        public static bool IsUncPath(string path)
        {
            // True only when the path begins with the temp-folder constant; null gives false.
            return path == null ? false : path.StartsWith(Constants.ChunkConstants.TEMP_FOLDER);
        }

        public static bool ForceRemigrationOverSize(Configuration configuration, string id, long size)
        {
            // A threshold of 0 or less turns the check off, and a size of 0 is never forced; e.g.
            // with a threshold of 1000, sizes of 1000 and up return true and 999 returns false.
            if (configuration.DocumentsForceRemigrationOver > 0 && size != 0 && size >= configuration.DocumentsForceRemigrationOver)
            {
                _log.Warn("{id} is over {size:#,##0} Bytes migrating again due to force remigration is set to on", id, size);
                return true;
            }
            return false;
        }

        public static bool ForceRemigrationDestinationFolder(bool isFolder, bool destinationFolderSet, bool isRoot)
        {
            // True only for a non-folder item at the root when a destination folder is set.
            if (!isFolder && destinationFolderSet && isRoot)
            {
                return true;
            }
            return false;
        }

        public static bool ForceRemigration(Configuration configuration, string id, string lastMigratedHash, string thisHash, long size, bool isFolder = false, bool destinationFolderSet = false, bool isRoot = false)
        {
            // Checks run in order: size threshold, then hash change under delta migration, then
            // the destination-folder rule; the first true wins, and only the first two log.
            if (ForceRemigrationOverSize(configuration, id, size))
            {
                return true;
            }
            // Delta drive Sync is only checked if local hashes are not the same
            // see MigrationDetailFile constructor
            if (configuration.DocumentsEnableDeltaDriveMigration && lastMigratedHash != thisHash)
            {
                // The hashes are compared with string inequality, so null and an empty string
                // count as different and force a remigration.
                _log.Warn("Forcing {0} last remigrate hash {1} does not match this hash {2}", id, lastMigratedHash, thisHash);
                return true;
            }
            return ForceRemigrationDestinationFolder(isFolder, destinationFolderSet, isRoot);
        }

        public static void DeleteFilesWithPattern(string staticFolder, string pattern)
        {
            // With two arguments, GetFiles searches only the top folder; the existence check skips
            // files removed after the listing.
            var tempfiles = System.IO.Directory.GetFiles(staticFolder, pattern);
            foreach (var f in tempfiles)
            {
                if (File.Exists(f))
                {
                    File.Delete(f);
                }
            }
        }

        /// <summary>
        /// Performs a retry on inner method for IO errors other than missing or too long paths
        /// </summary>
        public static List<string> GetFilePaths(string folderPath, List<string> filters)
        {
            return RetryHelper.GetDefault().Execute(
                () =>
                {
                    try
                    {
                        // "*.*" among the filters, or no filters at all, lists every file once;
                        // otherwise each filter is listed separately and the results appended, so
                        // a file matching two filters appears twice.
                        var pattern = "*.*";

                        if (filters == null || filters.Count == 0 || filters.Contains(pattern))
                        {
                            var filePaths = Directory.GetFiles(folderPath, pattern, SearchOption.TopDirectoryOnly);
                            return new List<string>(filePaths);
                        }

                        var listFileNames = new List<string>();

                        foreach (var filter in filters)
                        {
                            var filePaths = Directory.GetFiles(folderPath, filter, SearchOption.TopDirectoryOnly);
                            listFileNames.AddRange(filePaths);
                        }

                        return listFileNames;
                    }
                    catch (IOException ioex) when (!(ioex is DirectoryNotFoundException || ioex is FileNotFoundException || ioex is PathTooLongException))
                    {
                        // IOExceptions other than a missing directory, a missing file or a
                        // too-long path are rethrown unchanged so the retry helper can try again;
                        // those three fall to the last catch and become NonRetryableException.
                        _log.Warn("Error retrieving file names: {0} from {1}", ioex.Message, folderPath);
                        throw;
                    }
                    catch (ArgumentException argex)
                    {
                        // Invalid path characters fail the same way on every attempt, so the
                        // message lists the invalid file-name characters and a
                        // NonRetryableException ends the retries.
                        var errorMessage = $"ArguementException Message: {argex.Message} invalid path specified: {folderPath} Remove invalid characters and restart migration. Invalid Charaters are:\n" +
                            $"{string.Join(", ", Path.GetInvalidFileNameChars())}";

                        _log.Warn(errorMessage);
                        throw new NonRetryableException(errorMessage);
                    }
                    catch (Exception ex)
                    {
                        throw new NonRetryableException("failed to get file names from " + folderPath, ex);
                    }
                }, "Get file names from folder");
        }

        public static FileInfo RenameWithLastWriteDateAndMoveToSubdir(FileInfo file, string replacePattern, string moveToSubDirectory)
        {
            try
            {
                _log.Trace("RenameWithLastWriteDateAndMoveToSubdir:{path}", file.FullName);
                var lastModifiedString = file.LastWriteTimeUtc.ToString(Constants.FileConstants.RENAMED_FILE_DATE_PATTERN);
                var fileName = Path.GetFileNameWithoutExtension(file.Name);
                // If replacePattern matches the base name, every match is replaced with the
                // separator and the formatted UTC date; otherwise they are appended. The extension
                // is kept: e.g. "report-copy.txt" with pattern "-copy" becomes "report" +
                // separator + date + ".txt".
                var ext = Path.GetExtension(file.Name);

                // Remove pattern e.g. -copy from datepattern
                fileName = !string.IsNullOrEmpty(replacePattern) && Regex.IsMatch(fileName, replacePattern) ? Regex.Replace(fileName, replacePattern, Constants.FileConstants.RENAMED_FILE_DATE_SEPARATOR + lastModifiedString)
                                : fileName + Constants.FileConstants.RENAMED_FILE_DATE_SEPARATOR + lastModifiedString;

                //rename file with last modified
                var newFileName = fileName + ext;
                // With a subdirectory name, the file moves into that folder under its current
                // directory; MoveTo throws if that folder is missing or the new name is taken, and
                // the catch then returns null.
                var newPath = string.IsNullOrEmpty(moveToSubDirectory) ? Path.Combine(file.DirectoryName, newFileName) : Path.Combine(file.DirectoryName, moveToSubDirectory, newFileName);
                //return the renamed files
                file.MoveTo(newPath);
                return new FileInfo(newPath);
            }
            catch (Exception ex)
            {
                // Any failure is logged and null is returned, so callers must check for null.
                _log.Error(ex, "Error renaming file {0}", file?.FullName);
            }

            return null;
        }

        public static bool IsFileAccessible(FileInfo file)
        {
            FileStream fileStream = null;
            var path = string.Empty;

            try
            {
                path = file.FullName;
                // Opening for read and write with FileShare.None fails with an IOException while
                // any other handle is open, which counts as not accessible; other exception types,
                // such as UnauthorizedAccessException, are not caught.
                fileStream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException ex)
            {
                _log.Trace(ex, "File {fileName} is not accessible to read", path);
                return false;
            }
            finally
            {
                // The probe stream is closed at once so the check itself leaves the file unlocked.
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
            return true;
        }
    }
}
