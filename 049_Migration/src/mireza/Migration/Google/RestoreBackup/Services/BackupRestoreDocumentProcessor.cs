/*
 * Finishes restored folders in the local document store and records each item's outcome.
 * SetPermissionsAndFolderNames walks every folder mapping and merges the ACL entries inherited up
 * its parent chain through FixDocumentPermissions. It then loads the stored document, copies the
 * merged ACL and folder path onto it, saves it and counts it through ProcessDocument. The dbAccess
 * store is created once per instance for this user's InternalDocument records. Failures in
 * ProcessDocument are saved as item errors instead of being thrown.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Google.RestoreBackup.Interfaces;
using mireza.Migration.Google.RestoreBackup.Models;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Google.RestoreBackup.Services
{
    public partial class BackupRestoreDocumentProcessor : IBackupRestoreDocumentProcessor
    {
        private static readonly Logger log = LogManager.GetLogger(nameof(BackupRestoreDocumentProcessor));

        private readonly Configuration _configuration;
        private readonly IDbAccess dbAccess;
        private readonly IImportMonitor _importMonitor;
        private readonly IUserStatistics _userStatistics;
        private readonly string _userId;

        public BackupRestoreDocumentProcessor(IDbAccessCreator dbAccessCreator, IImportMonitor importMonitor,
            IUserStatistics userStatistics, Configuration configuration, string userId)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _importMonitor = importMonitor ?? throw new ArgumentNullException(nameof(importMonitor));
            _userStatistics = userStatistics ?? throw new ArgumentNullException(nameof(userStatistics));

            ThrowIf.Argument.IsNull(dbAccessCreator, nameof(dbAccessCreator));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));

            _userId = userId;

            dbAccess = dbAccessCreator.Create(configuration, typeof(InternalDocument), userId, true);
        }

        public void SetPermissionsAndFolderNames(IDictionary<string, BackupItemMapping> foldersMapping, InternalDocument rootFolder)
        {
            ThrowIf.Argument.IsNull(foldersMapping, nameof(foldersMapping));
            ThrowIf.Argument.IsNull(rootFolder, nameof(rootFolder));

            var processedIds = new HashSet<string>();
            foreach (var driveItem in foldersMapping.Select(x => x.Value).ToList())
            {
                // processedIds records the parents already visited so a cyclic parent chain cannot
                // loop; it is emptied before each walk.
                processedIds.Clear();
                FixDocumentPermissions(foldersMapping, driveItem, driveItem.Parent, processedIds);

                var document = new InternalDocument();
                // Mappings with no stored document are skipped here, although their ACL has
                // already been merged in memory.
                if (dbAccess.Load(document, driveItem.Id))
                {
                    document.AclList = driveItem.AclList;
                    // Items with no parent resolve against the restore root.
                    var parentId = driveItem.Parent ?? rootFolder.Id;

                    processedIds.Clear();
                    // Container folders keep their folder names unchanged; every other folder gets
                    // a computed path appended.
                    if (_configuration.BackupRestoreSettings?.FoldersToSkipCountingInStatistics?.Contains(driveItem.Id) != true)
                    {
                        driveItem.FolderPath = GetFolderPath(foldersMapping, driveItem, parentId, processedIds, string.Empty, rootFolder);
                        document.FolderNames.Add(driveItem.FolderPath);
                    }

                    // Saved with update allowed, because the document was just loaded and already
                    // exists.
                    dbAccess.Save(document, true);

                    ProcessDocument(document);
                }
            }
        }

        public void FixDocumentPermissions(IDictionary<string, BackupItemMapping> foldersMapping, BackupItemMapping item, string parentId, HashSet<string> processedIds)
        {
            ThrowIf.Argument.IsNull(foldersMapping, nameof(foldersMapping));

            // The walk stops at an item-specific ACL, at a missing parent or at a parent already
            // visited. Every stopping path ends by stripping owner entries, including owner
            // entries inherited from parents.
            if (item.AclChangedItemSpecific || string.IsNullOrEmpty(parentId) || processedIds.Contains(parentId))
            {
                RemoveOwnerPermissions(item);
                return;
            }

            if (foldersMapping.TryGetValue(parentId, out var parent) && parent.AclList != null)
            {
                processedIds.Add(parentId);
                // Add permissions from parent folders to current item
                foreach (var acl in parent.AclList)
                {
                    // Parent entries are added only for users not yet present, compared
                    // case-sensitively, so the nearer entry wins. For example, item {a}, parent
                    // {a, b} and grandparent {c} give {a, b, c}.
                    var userExists = item.AclList.FirstOrDefault(x => string.Compare(x.User, acl.User, StringComparison.InvariantCulture) == 0);
                    if (userExists is null)
                    {
                        item.AclList.Add(acl);
                    }
                }

                FixDocumentPermissions(foldersMapping, item, parent.Parent, processedIds);
            }
            else
            {
                // A parent that is not mapped, or that has no ACL, also ends the walk.
                RemoveOwnerPermissions(item);
            }
        }

        /// <summary>
        /// Saves a Backup Document to the database.
        /// </summary>
        /// <param name="document">backup document</param>
        /// <param name="allowUpdate">True to Update, else fails if already existing</param>
        public bool SaveDocument(InternalDocument document, bool allowUpdate)
        {
            return dbAccess.Save(document, allowUpdate);
        }

        /// <summary>
        /// Processes a Backup Document and updates UI statistics accordingly
        /// </summary>
        /// <param name="document">Drive Item</param>
        public void ProcessDocument(InternalDocument document)
        {
            ThrowIf.Argument.IsNull(document, (nameof(InternalDocument)));

            log.Trace("Importing item '{0}'", document);
            var itemResult = ItemExporterBase.GetItemResultExport(_configuration, document.Id, _userId, MessageType.Document);
            try
            {
                itemResult.Details = "Title: " + document.Title;
                // If this check throws, the success count is skipped and the error is saved for
                // the item instead of propagating.
                _importMonitor.CheckImport(document.Id, 0, _userStatistics, MessageType.Document);

                // Container folders are not counted as exported documents.
                if (_configuration.BackupRestoreSettings?.FoldersToSkipCountingInStatistics?.Contains(document.Id) != true)
                {
                    _userStatistics.DocumentExportSuccess++;
                }

                log.Trace("Document import Finished. Id '{0}'", document.Id);
            }
            catch (Exception ex)
            {
                SaveItemError(document.Id, ex.Message, ex);
                log.Warn(ex, "Unable to import backup document '{0}'", document.Id);
            }
        }

        public void SaveItemError(string id, string details, Exception ex)
        {
            ItemResult.SaveDocumentExportResult(_configuration, _userStatistics, id, _userId, details, ex, ItemResult.RESULT_FAILURE);
        }

        private void RemoveOwnerPermissions(BackupItemMapping item)
        {
            // The role is matched case-insensitively, so Owner and OWNER are removed too; a null
            // item or a null list is ignored.
            item?.AclList?.RemoveAll(x => string.Compare(x.Role, "owner", StringComparison.InvariantCultureIgnoreCase) == 0);
        }
    }
}
