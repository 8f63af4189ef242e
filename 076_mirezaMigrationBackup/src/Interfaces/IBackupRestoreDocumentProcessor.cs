/*
 * Contract for handling restored documents. It sets permissions and folder names from a folder
 * mapping keyed by string ID, saves or processes single documents, and records an item error with
 * an optional retry record.
 */
using mireza.Migration.Backup.Models;
using mireza.Migration.Core;
using System;
using System.Collections.Generic;

namespace mireza.Migration.Backup.Interfaces
{
    public interface IBackupRestoreDocumentProcessor
    {
        void SetPermissionsAndFolderNames(IDictionary<string, BackupItemMapping> foldersMapping, InternalDocument rootFolder);

        void FixDocumentPermissions(IDictionary<string, BackupItemMapping> foldersMapping, BackupItemMapping item, string parentId, HashSet<string> processedIds);

        bool SaveDocument(InternalDocument document, bool allowUpdate);

        void ProcessDocument(InternalDocument document);

        void SaveItemError(string id, string details, Exception ex, FailedItemRetry failedItemRetry = null);
    }
}
