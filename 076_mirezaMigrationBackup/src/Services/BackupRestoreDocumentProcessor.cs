/*
 * Finishes restored folders and reports documents to the import monitor, storing them through a
 * database accessor bound to InternalDocument for one user. SetPermissionsAndFolderNames walks the
 * folder mapping: for each folder it merges ACLs inherited from ancestors, loads the stored
 * document, attaches the merged ACLs and computed folder path, saves it and reports it. Failures
 * while reporting are recorded as item errors instead of propagating.
 */
using mireza.Common;
using mireza.Migration.Backup.Interfaces;
using mireza.Migration.Backup.Models;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Backup.Services
{
    public sealed partial class BackupRestoreDocumentProcessor : IBackupRestoreDocumentProcessor
    {
        private static readonly Logger logger = LogManager.GetLogger("BackupRestoreDocumentProcessor");
        private readonly Configuration configuration;
        private readonly IDbAccess dbAccess;
        private readonly IImportMonitor importMonitor;
        private readonly IUserStatistics userStatistics;
        private readonly string userId;

        /// <summary>
        /// The configuration, import monitor and user statistics must not be null, and the user id
        /// must not be empty.
        /// </summary>
        public BackupRestoreDocumentProcessor(
            IDbAccessCreator dbAccessCreator,
            IImportMonitor importMonitor,
            IUserStatistics userStatistics,
            Configuration configuration,
            string userId)
        {
            this.configuration = configuration ?? throw new ArgumentNullException("configuration");
            this.importMonitor = importMonitor ?? throw new ArgumentNullException("importMonitor");
            this.userStatistics = userStatistics ?? throw new ArgumentNullException("userStatistics");

            ThrowIf.Argument.IsNull(dbAccessCreator, nameof(dbAccessCreator));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));

            this.userId = userId;
            this.dbAccess = dbAccessCreator.Create(configuration, typeof(InternalDocument), userId, true, false);
        }

        /// <summary>
        /// The folder list is copied before iterating, and a fresh visited-id set is used for each
        /// folder. Folders whose document cannot be loaded are skipped entirely.
        /// </summary>
        public void SetPermissionsAndFolderNames(IDictionary<string, BackupItemMapping> foldersMapping, InternalDocument rootFolder)
        {
            ThrowIf.Argument.IsNull(foldersMapping, nameof(foldersMapping));
            foreach (var item in foldersMapping.Select(i => i.Value).ToList())
            {
                HashSet<string> processedIds = new HashSet<string>();
                this.FixDocumentPermissions(foldersMapping, item, item.Parent, processedIds);

                var internalDocument = new InternalDocument();
                if (this.dbAccess.Load(internalDocument, item.Id))
                {
                    internalDocument.AclList = item.AclList;
                    // The parent falls back to the root folder's id, then to an empty string when
                    // there is no root folder.
                    string parentId = item.Parent ?? rootFolder?.Id ?? string.Empty; // in case of subfolder assign actual to computed folder path
                    // Cleared so ids visited during the ACL walk do not block the folder-path
                    // walk.
                    processedIds.Clear();
                    ////If this folder is not visible as part of the results, then its a hidden/otherwise-inaccessible-to-user folder, and therefore does not count
                    if (this.configuration.BackupRestoreSettings?.FoldersToSkipCountingInStatistics?.Contains(item.Id) != true)
                    {
                        item.FolderPath = this.GetFolderNames(foldersMapping, item, parentId, processedIds, string.Empty, rootFolder);
                        internalDocument.FolderNames.Add(item.FolderPath);
                    }

                    // Saved with updates allowed, because the document already exists in storage.
                    this.dbAccess.Save(internalDocument, true);
                    this.ProcessDocument(internalDocument);
                }
            }
        }

        /// <summary>
        /// Walks up the parent chain, adding each ancestor ACL entry whose user is not already
        /// present; user comparison is case-sensitive. The walk stops at an item with its own ACL,
        /// an empty parent, an already visited parent, or a parent missing from the mapping or
        /// without ACLs; at every stop, owner entries are removed. For example, C with {x}, parent
        /// B {y}, grandparent A {x,z} ends with {x,y,z}.
        /// </summary>
        public void FixDocumentPermissions(IDictionary<string, BackupItemMapping> foldersMapping, BackupItemMapping item, string parentId, HashSet<string> processedIds)
        {
            ThrowIf.Argument.IsNull(foldersMapping, nameof(foldersMapping));
            if (item.AclChangedItemSpecific || string.IsNullOrEmpty(parentId) || processedIds.Contains(parentId))
            {
                this.CleanupFolderOwner(item);
                return;
            }

            if (foldersMapping.TryGetValue(parentId, out var parent) && parent.AclList != null)
            {
                // Recording the parent before recursing ends the walk if the parent chain loops
                // back.
                processedIds.Add(parentId);
                foreach (var parentAcl in parent.AclList)
                {
                    if (item.AclList.Find(acl => string.Compare(acl.User, parentAcl.User, StringComparison.InvariantCulture) == 0) == null)
                    {
                        item.AclList.Add(parentAcl);
                    }
                }

                this.FixDocumentPermissions(foldersMapping, item, parent.Parent, processedIds);
            }
            else
            {
                this.CleanupFolderOwner(item);
            }
        }

        public bool SaveDocument(InternalDocument document, bool allowUpdate)
        {
            return this.dbAccess.Save(document, allowUpdate);
        }

        /// <summary>
        /// Registers the document with the import monitor and counts it as exported unless its id
        /// is in the skip list. Errors are saved as item results and logged, never rethrown.
        /// </summary>
        public void ProcessDocument(InternalDocument document)
        {
            ThrowIf.Argument.IsNull(document, nameof(document));
            logger.Trace("Importing document document:{0}", document);

            try
            {
                //Note, we ignore this result because it doesn't impact the number of documents we're going to export/import, which is what we're actually counting for purposes of the MigrationSetup.TotalDocuments estimated value which is used to decide when we're done processing (when they match eventually)
                this.importMonitor.CheckImport(document.Id, 0, this.userStatistics, MessageType.Document);

                ////If this folder is not visible as part of the results, then its a hidden/otherwise-inaccessible-to-user folder, and therefore does not count
                if (this.configuration.BackupRestoreSettings?.FoldersToSkipCountingInStatistics?.Contains(document.Id) != true)
                {
                    this.userStatistics.DocumentExportSuccess++;
                }
                logger.Trace("Success exporting document documentId::{0}", document.Id);
            }
            catch (Exception ex)
            {
                this.SaveItemError(document.Id, ex.Message, ex, document.FailedItemRetry);
                logger.Warn(ex, "Error exporting document documentId::{0}", document.Id);
            }
        }

        /// <summary>
        /// Stores the failure with status 500 under this processor's user id, passing any retry
        /// information along.
        /// </summary>
        public void SaveItemError(string id, string details, Exception ex, FailedItemRetry failedItemRetry = null)
        {
            ItemResult.SaveDocumentExportResult(this.configuration, this.userStatistics, id, this.userId, details, ex, 500, failedItemRetry);
        }

        private void CleanupFolderOwner(BackupItemMapping item)
        {
            if (item != null && item.AclList != null)
            {
                // Removes owner-role entries case-insensitively; a null item or ACL list is
                // ignored.
                item.AclList.RemoveAll(acl => string.Compare(acl.Role, "owner", StringComparison.InvariantCultureIgnoreCase) == 0);
            }
        }
    }
}
