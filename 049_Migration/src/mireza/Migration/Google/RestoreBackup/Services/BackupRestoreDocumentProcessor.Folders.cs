using mireza.Migration.Core;
using mireza.Migration.Google.RestoreBackup.Models;
using System.Collections.Generic;

namespace mireza.Migration.Google.RestoreBackup.Services
{
    public partial class BackupRestoreDocumentProcessor
    {
        /// <summary>
        /// The folder's path, names joined by '/': the item's name after those of its parents. The
        /// walk stops at the restore root, at a parent that is not mapped, or at one already visited
        /// (a loop); there the root's path (its mapped FolderPath, else its title) starts the path.
        /// </summary>
        private string GetFolderPath(IDictionary<string, BackupItemMapping> foldersMapping, BackupItemMapping item, string parentId,
            HashSet<string> processedIds, string path, InternalDocument rootFolder)
        {
            path = string.IsNullOrEmpty(path) ? item.FolderName : item.FolderName + "/" + path;

            if (!string.IsNullOrEmpty(parentId)
                && parentId != rootFolder?.Id
                && processedIds.Add(parentId)
                && foldersMapping.TryGetValue(parentId, out BackupItemMapping parent))
            {
                return GetFolderPath(foldersMapping, parent, parent.Parent ?? rootFolder?.Id ?? string.Empty, processedIds, path, rootFolder);
            }

            string rootPath = rootFolder == null ? null
                : foldersMapping.TryGetValue(rootFolder.Id, out BackupItemMapping root) && !string.IsNullOrEmpty(root.FolderPath) ? root.FolderPath : rootFolder.Title;
            return string.IsNullOrEmpty(rootPath) ? path : rootPath + "/" + path;
        }
    }
}
