using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.SharePoint.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.SharePoint.Common
{
    /// <summary>
    /// The file half of SharePointPathManager: where a file goes, and the parent chain of a
    /// folder whose parents are not imported yet.
    /// </summary>
    public partial class SharePointPathManager
    {
        /// <summary>
        /// The destination folder and name of a file. Its folder is that of its nearest imported
        /// parent; a path still too long after truncation sends the file to the failed-truncation
        /// folder when that folder is wanted (once, isRetry), else throws.
        /// </summary>
        public SharePointPathManagerFileOutput GetFilePath(InternalDocument document, UserConfiguration userConfiguration, bool isRetry = false)
        {
            ThrowIf.Argument.IsNull(document, nameof(document));

            if (document.IsFolder)
            {
                throw new InvalidOperationException("Folders are only supported by the folder path");
            }

            var forceMigration = this.ShouldForceRemigration(document, out var listItemId, out var id);
            var folderPath = this.GetPathParentsForced(document,
                new Dictionary<string, InternalDocument>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<string>()) ?? "/";

            var throwIfExceeded = isRetry || !this.ShouldCreateFailedTruncateFolder;
            if (!this.TryGetValidFilePath(document, folderPath, out var fileName, out var parentFolderPath, out var truncatedFolderPath, throwIfExceeded))
            {
                log.Warn("File {0} is moved to the failed truncation folder", document.Id);
                this.MoveToOrphanFolder(document, userConfiguration);
                return this.GetFilePath(document, userConfiguration, true);
            }

            var outputFolderPath = this.configuration.SharePointTruncateFolder ? truncatedFolderPath : parentFolderPath;
            var parentFolder = InternalSharePointItemImportHelper.GetByPath(this.configuration, this.userId, this.listUniqueId, outputFolderPath?.Trim('/'));

            return new SharePointPathManagerFileOutput
            {
                Id = id,
                ItemId = listItemId,
                ForceMigration = forceMigration,
                FolderPath = outputFolderPath,
                FileName = fileName,
                ParentFolderUniqueId = parentFolder?.ListItemUniqueId,
            };
        }

        /// <summary>
        /// The destination path of a folder's parent. The parents are walked up through the folder
        /// map until one that is already imported (or the library root); the ones in between are
        /// listed top-down in destinationParentFolderPathsToCheck and given their destination
        /// paths in existingDestinationFolder. A folder marked for re-migration adds its path to
        /// forceMigrateItem.
        /// </summary>
        private string GetFolderPathParents(InternalDocument document, Dictionary<string, InternalDocument> existingDestinationFolder, List<string> destinationParentFolderPathsToCheck, List<string> forceMigrateItem)
        {
            var missingParents = new List<string>();
            var visited = new HashSet<string>();
            string basePath = null;
            var parentIds = document.ParentFolders ?? new List<string>();
            var current = parentIds.FirstOrDefault(p => IsParentFoldersUnsplittable(p) || this.destinationFolders.ContainsKey(p)) ?? parentIds.FirstOrDefault();

            while (current != null && visited.Add(current))
            {
                if (IsParentFoldersUnsplittable(current))
                {
                    basePath = string.Empty;
                    break;
                }

                if (InternalSharePointItemImportHelper.TryGetItemByOriginalLocationOrDocumentId(this.configuration, this.userId, current, this.listUniqueId, out var importedParent))
                {
                    basePath = importedParent.Path;
                    break;
                }

                if (!this.destinationFolders.TryGetValue(current, out var parentFolder))
                {
                    break;
                }

                missingParents.Add(current);
                current = parentFolder.ParentFolders?.FirstOrDefault();
            }

            if (basePath == null)
            {
                basePath = this.GetDefaultParentPath();
            }

            missingParents.Reverse();
            destinationParentFolderPathsToCheck.AddRange(missingParents);

            var path = basePath.Trim('/');
            this.AssignForceMigrationFolders(existingDestinationFolder, destinationParentFolderPathsToCheck, ref path);

            if (document.ForceRemigration)
            {
                forceMigrateItem.Add(path);
            }

            return path;
        }

        /// <summary>
        /// Where items with no imported parent go: the configured top-level folder and the user's
        /// destination path, joined in that order, or the library root.
        /// </summary>
        private string GetDefaultParentPath()
        {
            var configurationDestinationPath = this.configuration.UserConfigurations.FirstOrDefault(p => p.ImportName == this.userId)?.DocumentsDestinationPath ?? string.Empty;
            var topLevelFolderDestinationPath = this.configuration.SharePointTopLevelFolder ?? string.Empty;
            var parts = new[] { topLevelFolderDestinationPath, configurationDestinationPath }.Select(p => p.Trim(' ', '/')).Where(p => p.Length > 0);
            return string.Join("/", parts);
        }
    }
}
