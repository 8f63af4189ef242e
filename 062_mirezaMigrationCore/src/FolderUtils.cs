/*
 * Sets up the top-level drive folder for a user's document migration, builds the folder IDs that
 * key such folders, and lists a local folder tree. ProcessTopLevelFolder gets its ID from
 * GenerateTopLevelFolderId. It then creates and saves the top-level document and its export result
 * under that ID, updates statistics and notifies an optional monitor. GetDirectoryPaths walks a
 * local path recursively, and each level runs inside its own retry call.
 */
using mireza.Common;
using mireza.Migration.Core.Interfaces;
using NLog;
using Pri.LongPath;
using System;
using System.Collections.Generic;
using System.IO;
using Directory = System.IO.Directory;
using Path = System.IO.Path;
namespace mireza.Migration.Core
{
    public class FolderUtils
    {

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public static InternalDocument ProcessTopLevelFolder(Configuration configuration, IImportMonitor monitor, IUserStatistics statistics, UserConfiguration user, DocumentLocationType streamType, SharePointDocumentLibrary listDetail = null)
        {
            // No top-level folder is made when none is configured or when the user is a Microsoft
            // Team; callers get null.
            if (string.IsNullOrEmpty(configuration.SharePointTopLevelFolder) || user.ObjectType == UserType.MicrosoftTeam)
            {
                return null;
            }

            // The same ID keys the export result, the exporter and the monitor check, so all three
            // refer to one item.
            string primaryId = GenerateTopLevelFolderId(configuration, user);
            string replacedTopLevelFolder = MessageLabelHelper.GetReplacedTopLevelFolder(configuration, user);
            ItemResultExport result = ItemExporterBase.GetItemResultExport(configuration, primaryId, user.ImportName, MessageType.Document);
            result.Details = string.Format("User Drive Root Folder {0}", replacedTopLevelFolder);
            FileExporterBase fileExporter = new FileExporterBase(configuration, user, primaryId);
            InternalDocument returnDoc = fileExporter.CreateTopLevelDocument(streamType, listDetail);
            fileExporter.Save(statistics, true);
            result.Save(true, true);

            // In this case the document and result are still saved; only the success counter is
            // left unchanged.
            if (IsGoogleDriveDeprovisioning(configuration))
            {
                _logger.Trace("Skipping Google Drive folder OverallStatistics for the purposes of deprovisioning.");
            }
            else
            {
                statistics.DocumentExportSuccess++;
            }
            _logger.Debug("Imported Top-Level folder: '{0}'", replacedTopLevelFolder);

            if (monitor != null)
            {
                monitor.CheckImport(primaryId, 0, statistics, MessageType.Document);
            }
            return returnDoc;
        }

        private static bool IsGoogleDriveDeprovisioning(Configuration configuration)
        {
            // True only when deprovisioning, exporting from cloud storage, and importing into a
            // Google platform or Office 365.
            return configuration.IsDeprovisioningMode && PlatformHelper.IsCloudStorageExport(configuration.MigrationPlatform) && (PlatformHelper.IsGoogleImport(configuration.MigrationPlatformImport) || configuration.MigrationPlatformImport == MigrationPlatformImport.Office365);
        }

        public static List<string> GetDirectoryPaths(String folderPath)
        {
            string localFolderPath = folderPath;
            // Each recursive call goes through its own RetryHelper execution.
            var folders = RetryHelper.GetDefault().Execute<List<string>>(delegate
            {
                try
                {
                    // Results come in pre-order: a folder, then each child's whole subtree, in the
                    // order GetDirectories returns them. For example, root holding A (with A1) and
                    // B gives root, root\A, root\A\A1, root\B.
                    List<string> dircs = new List<string> { localFolderPath };
                    _logger.Debug("SPC:: Path to search {0} for drive folders", localFolderPath);
                    string[] directoryList;
                    try
                    {
                        directoryList = Directory.GetDirectories(localFolderPath, "*", SearchOption.TopDirectoryOnly);
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn("Error getting directory list {0} {1}", localFolderPath, ex.Message);
                        throw;
                    }
                    foreach (string dir in directoryList)
                    {
                        dircs.AddRange(GetDirectoryPaths(dir));
                    }
                    return dircs;
                }
                catch (IOException ioEx) when (!(ioEx is DirectoryNotFoundException || ioEx is FileNotFoundException || ioEx is PathTooLongException))
                {
                    _logger.Warn("IOException occured. Please rerun scan. Details: {0}", ioEx.Message);
                    throw;
                }
                catch (ArgumentException argEx)
                {
                    // An invalid path argument is reported together with the full list of
                    // characters not allowed in file names.
                    string message = "ERROR:: " + argEx.Message + " - " + localFolderPath + ". Please do not use this forbidden character(s): " + string.Join(", ", Path.GetInvalidFileNameChars());
                    _logger.Warn(message);
                    throw new NonRetryableException(message);
                }
                catch (Exception ex)
                {
                    throw new NonRetryableException("Error iterating folders in GetDirectoryPaths", ex);
                }
            }, "GetDirectoryPaths");
            return folders;
        }

        public static string GenerateTopLevelFolderId(Configuration configuration, UserConfiguration user)
        {
            return GenerateFolderObjectId(configuration, user, configuration.SharePointTopLevelFolder, MessageLabelHelper.GetReplacedTopLevelFolder(configuration, user), "Top Level");
        }

        /// <summary>
        /// Uses the same scheme as the top-level ID, but with the legacy shared-drives container
        /// name and the replaced orphan folder.
        /// </summary>
        public static string GenerateOrphanFolderId(Configuration configuration, UserConfiguration user)
        {
            return GenerateFolderObjectId(configuration, user, ItemType.LEGACY_SHARED_DRIVES_CONTAINER_NAME, MessageLabelHelper.GetReplacedOrphanFolder(configuration, user), "Orphan");
        }

        /// <summary>
        /// Joins container, folder and import name with hyphens. Container "Drive", folder "Root"
        /// and import name "user1" give "Drive-Root-user1". An empty folder with that import name
        /// gives "Drive--user1", and with neither it is just "Drive".
        /// </summary>
        private static string GenerateFolderObjectId(Configuration configuration, UserConfiguration user, string container, string folder, string folderType)
        {
            _logger.Debug("Using importName to create {0} folder...", folderType);
            if (user != null && !string.IsNullOrEmpty(user.ImportName))
            {
                folder = folder + "-" + user.ImportName;
            }
            else
            {
                _logger.Warn("There is no importName provided for folder {0}", folderType);
            }
            if (!string.IsNullOrEmpty(folder))
            {
                container = container + "-" + folder;
            }
            _logger.Debug("Using {1}, to create {0} Id", folderType, container);
            // Characters are then replaced depending on the import platform: apostrophes become
            // underscores when no platform is set, and slashes become underscores for Office 365.
            // Other platforms keep the ID as built.
            if (configuration.MigrationPlatformImport == MigrationPlatformImport.None)
            {
                container = container.Replace('\'', '_');
            }
            if (configuration.MigrationPlatformImport == MigrationPlatformImport.Office365)
            {
                container = container.Replace('/', '_');
            }
            return container;
        }

    }
}
