using System.Collections.Generic;
using mireza.Migration.Backup.Models;
using mireza.Migration.Core;

namespace mireza.Migration.Backup.Services
{
    public sealed partial class BackupRestoreDocumentProcessor
    {
        /// <summary>
        /// The folder's path from the restore folder down, names joined by '/': the item's name
        /// after those of its parents. The walk stops at the restore folder, at a parent that is
        /// not in the map, or at one already visited (a loop), where the restore folder's title
        /// (when there is one) starts the path.
        /// </summary>
        private string GetFolderNames(IDictionary<string, BackupItemMapping> foldersMapping, BackupItemMapping item, string parentId, HashSet<string> processedIds, string path, InternalDocument rootFolder)
        {
            path = string.IsNullOrEmpty(path) ? item.FolderName : item.FolderName + "/" + path;

            if (!string.IsNullOrEmpty(parentId)
                && parentId != rootFolder?.Id
                && processedIds.Add(parentId)
                && foldersMapping.TryGetValue(parentId, out var parent))
            {
                return this.GetFolderNames(foldersMapping, parent, parent.Parent ?? rootFolder?.Id ?? string.Empty, processedIds, path, rootFolder);
            }

            return rootFolder == null || string.IsNullOrEmpty(rootFolder.Title) ? path : rootFolder.Title + "/" + path;
        }
    }
}
