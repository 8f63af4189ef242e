using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Google.RestoreBackup.Models;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Google.RestoreBackup.Services
{
    /// <summary>
    /// The restore's folders and items: container folders first, then each backed-up Drive item
    /// turned into a document. Folders are saved and mapped (their paths and inherited permissions
    /// are settled by SetPermissionsAndFolderNames once all folders are read, which also hands them
    /// to the import monitor); files are placed in their folder's path, saved and handed over.
    /// </summary>
    public partial class BackupRestoreDocumentExporter
    {
        /// <summary>
        /// Saves a container folder of the restore and maps it; parentPath is the path of the
        /// folder it lies in (null for the top one).
        /// </summary>
        private void ProcessFolder(InternalDocument folder, string parentPath)
        {
            _exportedIds.Add(folder.Id);
            foldersMapping[folder.Id] = new BackupItemMapping
            {
                Id = folder.Id,
                AclList = folder.AclList ?? new List<AclItem>(),
                AclChangedItemSpecific = folder.AclChangedItemSpecific,
                Parent = folder.ParentFolders?.FirstOrDefault(p => !string.IsNullOrEmpty(p)),
                FolderName = folder.Title,
                FolderPath = string.IsNullOrEmpty(parentPath) ? folder.Title : parentPath + "/" + folder.Title
            };
            _backupRestoreDocumentProcessor.SaveDocument(folder, true);
        }

        private void ProcessBackupDriveItem(BackupDocumentItem item)
        {
            if (Controller.Stop)
            {
                throw new CoreExportException("Stop execution requested");
            }

            InternalDocument document = ConvertBackupDocumentItemToDocument(item);
            if (!_exportedIds.Add(document.Id))
            {
                // already exported in this run
                return;
            }

            ProcessDocumentPermissions(document);

            // The parent's mapping key is the restored id of the first backed-up parent.
            string parentSourceId = document.ParentFolders.FirstOrDefault(p => !string.IsNullOrEmpty(p));
            string parentId = parentSourceId == null ? null : MakeUniqueId(parentSourceId);

            if (document.IsFolder)
            {
                foldersMapping[document.Id] = new BackupItemMapping
                {
                    Id = document.Id,
                    AclList = document.AclList ?? new List<AclItem>(),
                    AclChangedItemSpecific = document.AclChangedItemSpecific,
                    Parent = parentId,
                    FolderName = document.Title
                };
                _backupRestoreDocumentProcessor.SaveDocument(document, true);
                return;
            }

            if (parentId != null && foldersMapping.TryGetValue(parentId, out BackupItemMapping parent) && !string.IsNullOrEmpty(parent.FolderPath))
            {
                document.ParentFolders = new List<string> { parentId };
                document.FolderNames.Add(parent.FolderPath);
            }
            else if (topLevel != null)
            {
                // No backed-up parent: the file goes straight into the restore folder.
                document.ParentFolders = new List<string> { topLevel.Id };
                document.FolderNames.Add(foldersMapping.TryGetValue(topLevel.Id, out BackupItemMapping top) ? top.FolderPath : topLevel.Title);
            }

            if (_backupRestoreDocumentProcessor.SaveDocument(document, true))
            {
                _backupRestoreDocumentProcessor.ProcessDocument(document);
            }
        }
    }
}
