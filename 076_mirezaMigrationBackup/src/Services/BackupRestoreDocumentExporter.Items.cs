using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Common;
using mireza.Migration.Backup.Models;
using mireza.Migration.Backup.Utils;
using mireza.Migration.Core;

namespace mireza.Migration.Backup.Services
{
    /// <summary>
    /// The restore's folders and items: the top restore folder, then each backed-up item turned
    /// into a document, saved, and (documents only) handed to the import monitor.
    /// </summary>
    public sealed partial class BackupRestoreDocumentExporter
    {
        /// <summary>
        /// Creates the folder that the restored items go under ("MelveVia Restorations"), one per
        /// restore and user, and hands it to the import monitor first.
        /// </summary>
        private void ProcessFolders()
        {
            this.rootFolder = this.CreateDocumentTypeFolderFromId(
                this.GetDocumentId(BackupRestoreConstants.RESTORE_FOLDER_ID),
                BackupRestoreConstants.RESTORE_FOLDER_LABEL_NAME,
                string.Empty);
            this.rootFolder.FolderNames.Add(this.rootFolder.Title);
            this.AssignPermissions(this.rootFolder);

            if (this.backupRestoreDocumentProcessor.SaveDocument(this.rootFolder, true))
            {
                this.backupRestoreDocumentProcessor.ProcessDocument(this.rootFolder);
            }
        }

        /// <summary>
        /// A folder is saved and recorded in the folder map (its path and inherited permissions are
        /// settled once all folders are read); a document is placed in its folder's path, saved
        /// and handed to the import monitor. A failure is recorded against the item and does not
        /// stop the others.
        /// </summary>
        private void ProcessBackupItem(BackupDocumentItem item)
        {
            if (Controller.Stop)
            {
                throw new CoreExportException("Stop execution requested");
            }

            var failedItemRetry = item.IsFolder
                ? null
                : this.failedItemManager.CreateFailedItemRetry(this._configuration,
                    this._userStatistics.UserId,
                    item.Id,
                    MessageType.Document,
                    BackupFailedItemHelper.CreateDocumentDictionary(item.Id),
                    this._userStatistics.UserExportName);

            string documentId = null;
            try
            {
                var document = this.ConvertToInternalDocument(item);
                documentId = document.Id;
                if (!this._exportedIds.Add(document.Id))
                {
                    // already exported.
                    return;
                }

                document.FailedItemRetry = failedItemRetry;
                this.AssignPermissions(document);

                // The parent's mapping key is the restored id of the first backed-up parent.
                var parentSourceId = document.ParentFolders.FirstOrDefault(p => !string.IsNullOrEmpty(p));
                var parentId = parentSourceId == null ? null : this.GetDocumentId(parentSourceId);

                if (document.IsFolder)
                {
                    this.folderList[document.Id] = new BackupItemMapping
                    {
                        Id = document.Id,
                        AclList = document.AclList ?? new List<AclItem>(),
                        AclChangedItemSpecific = document.AclChangedItemSpecific,
                        Parent = parentId,
                        FolderName = document.Title
                    };
                    this.backupRestoreDocumentProcessor.SaveDocument(document, true);
                    return;
                }

                if (parentId != null && this.folderList.TryGetValue(parentId, out var parent) && !string.IsNullOrEmpty(parent.FolderPath))
                {
                    document.FolderNames.Add(parent.FolderPath);
                }
                else if (this.rootFolder != null)
                {
                    // No backed-up parent: the document goes straight into the restore folder.
                    document.ParentFolders = new List<string> { this.rootFolder.OriginalLocation };
                    document.FolderNames.Add(this.rootFolder.Title);
                }

                if (this.backupRestoreDocumentProcessor.SaveDocument(document, true))
                {
                    this.backupRestoreDocumentProcessor.ProcessDocument(document);
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Failed to restore backup item {0}", item?.Id);
                this.backupRestoreDocumentProcessor.SaveItemError(documentId ?? item?.Id, ex.Message, ex, failedItemRetry);
            }
        }
    }
}
