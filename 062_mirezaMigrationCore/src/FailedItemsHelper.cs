/*
 * Keeps a process-wide set of item ids read from a user's failed-items CSV, so that a
 * failed-items-only run migrates only those items. Load reads the file once under a named mutex.
 * It keeps rows whose type matches the requested message type and whose user matches, then marks
 * the set as loaded. ShouldMigrateFile checks ids against the set, and Clear resets both the set
 * and the flag so that another file can be loaded. Because the state is static, a process holds at
 * most one loaded set at a time.
 */
using mireza.Common;
using mireza.Migration.Core.Exceptions;
using CsvHelper;
using CsvHelper.Configuration;
using NLog;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using File = System.IO.File;
using Path = System.IO.Path;

namespace mireza.Migration.Core
{
    public static class FailedItemsHelper
    {
        private static readonly Logger _log = LogManager.GetLogger("FailedItemsHelper");
        /// <summary>
        /// Shared by all callers; filled only by Load and emptied only by Clear.
        /// </summary>
        private static readonly ConcurrentHashSet<string> _sourceIds = new mireza.Common.ConcurrentHashSet<string>();
        /// <summary>
        /// Stays false until a load finds at least one matching id; while false, ShouldMigrateFile
        /// lets every item through.
        /// </summary>
        private static bool _isLoaded = false;

        public static void Load(
            string importUserId,
            MessageType messageType,
            Configuration configuration,
            string directoryPath = null)
        {
            ThrowIf.Argument.IsEmpty(importUserId, nameof(importUserId));

            if (string.IsNullOrEmpty(directoryPath))
            {
                // Gets set only if we're downloading failed items from Sqlite to a local file
                directoryPath = configuration.StorageContext.GetDomainFailedItemFileFolder(configuration.ImportDomain);
            }

            // The file name is the sanitised user id plus ".csv", inside the chosen folder.
            var fileName = Path.Combine(directoryPath, StringUtil.SanitiseUserId(importUserId) + ".csv");

            // A missing file is not an error: nothing loads, so every item is migrated.
            if (!File.Exists(fileName))
            {
                _log.Debug("Failed items file {0} doesn't exists for user {1}", fileName, importUserId);
                return;
            }

            MutexLocker.LockAndExecute(
                () =>
                {
                    // Checked inside the lock so two concurrent callers cannot both read the file;
                    // after a successful load, any further Load does nothing, even for another
                    // user or type, until Clear is called.
                    if (_isLoaded)
                    {
                        // Already loaded
                        return;
                    }

                    try
                    {
                        // The null handlers stop CsvHelper from throwing on missing fields or
                        // header mismatches, so absent columns leave properties at their defaults
                        // and such rows usually fail the filter.
                        var csvOptions = new CsvConfiguration(CultureInfo.InvariantCulture)
                        {
                            Delimiter = ",",
                            MissingFieldFound = null,
                            HeaderValidated = null,
                        };

                        using (var reader = new CsvReader(new StreamReader(new FileStream(fileName, FileMode.Open, FileAccess.Read)), csvOptions))
                        {
                            foreach (var itemResult in reader.GetRecords<ItemResult>())
                            {
                                if (ShouldAddSourceId(importUserId, messageType, itemResult))
                                {
                                    _sourceIds.Add(itemResult.Id);
                                }
                            }
                        }

                        // A file with no matching rows aborts by throwing, and _isLoaded stays
                        // false.
                        if (!_sourceIds.Any())
                        {
                            throw new FailedItemException($"There are no failed '{messageType}' items found in file '{fileName}'. Aborting migration.");
                        }

                        _isLoaded = true;
                        _log.Debug("Identified {0} failed {1} items for user {2} to migrate. Will attempt to import the rest as normal",
                            _sourceIds?.Count ?? 0,
                            messageType,
                            importUserId);
                    }
                    catch (Exception ex)
                    {
                        _log.Error(ex, "Error reading failed items for export. Exception: {0}", ex.Message);
                        throw; // Let the reporting layer handle it, don't want to import everything
                    }
                },
                MutexInstance.ReadFailItem);
        }

        /// <summary>
        /// A row counts only if it has an id, its DetailedType equals the enum name exactly
        /// (case-sensitive), and its UserId matches ignoring case; e.g. Document matches "Document"
        /// but not "document".
        /// </summary>
        private static bool ShouldAddSourceId(string userId, MessageType type, ItemResult result)
        {
            return result != null && !string.IsNullOrEmpty(result.Id)
                && type.ToString().Equals(result.DetailedType)
                && result.UserId != null && result.UserId.Equals(userId, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Will always return true if there were no failed items to migrate, or if the itemId was detected in the csv to migrate
        /// Call this method ONLY when FailedItemsHelper needs to be used i.e. when configuration.MigrationType == MigrationType.RunFailedItemsOnly
        /// </summary>
        /// <param name="itemId">itemId of the source email</param>
        public static bool ShouldMigrateFile(string itemId)
        {
            // An empty id throws even when nothing is loaded.
            ThrowIf.Argument.IsEmpty(itemId, nameof(itemId));

            // Read as !_isLoaded || (set non-null && contains id), so before a load every id
            // passes and after a load only listed ids do.
            return !_isLoaded || _sourceIds != null && _sourceIds.Contains(itemId);
        }

        /// <summary>
        /// Allows for a new csv to be loaded
        /// </summary>
        public static void Clear()
        {
            _isLoaded = false;
            _sourceIds.Clear();
        }

        public static int Count()
        {
            // Number of ids currently held; 0 after Clear.
            return _sourceIds?.Count ?? 0;
        }
    }
}
