/*
 * Decides whether a migrated document is orphaned and prepares the orphaned folder that such
 * documents are placed under. Folders are judged by their original location and files by their
 * parent folders. Both are checked against a map of orphaned folders keyed by folder id, in which
 * each entry gives a name, a parent id and an authenticated-user flag. Ids and names are worked
 * out lazily and cached in instance fields. The physical orphaned folder is saved at most once per
 * instance, under a lock, and its creation is reported to the export results, the statistics and
 * the import monitor. Display paths are built by walking the ParentId chain upward.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;

using NLog;

using System;
using System.Collections.Generic;
using System.Linq;


namespace mireza.Migration.Google.OrphanedDocuments
{
    public partial class OrphanedDocumentProcessor : IOrphanedDocumentProcessor
    {
        /// <summary>
        /// Cached results of the lazy getters below; an empty value means "not computed yet", so a
        /// getter whose source yields empty recomputes on every call.
        /// </summary>
        private string _orphanedFolderId;
        private string _topLevelFolderId;
        private string _topLevelFolderName;
        /// <summary>
        /// Set only when the folder save succeeds, so a failed save lets a later call try again.
        /// </summary>
        private bool _isOrphanedFolderCreated;
        private string _orphanedFolderInternalId;

        private readonly Core.Configuration _configuration;
        private readonly UserConfiguration _user;
        private readonly IImportMonitor _importMonitor;

        private static readonly Logger _log = LogManager.GetLogger("orphaned");
        /// <summary>
        /// Static, so folder creation is serialized across every processor instance, while the
        /// created flag stays per instance.
        /// </summary>
        private static object _syncLock = new object();
        private readonly string _userId;
        private readonly IUserStatistics _statistics;
        private readonly IDbAccess _dbAccessInternalDocument;
        private readonly IDbAccess _dbAccessItemResultExport;

        public OrphanedDocumentProcessor(Core.Configuration configuration,
            UserConfiguration user,
            IImportMonitor importMonitor,
            IUserStatistics statistics,
            string userId,
            IDbAccess dbAccessInternalDocument,
            IDbAccess dbAccessItemResultExport)
        {
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));

            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _user = user ?? throw new ArgumentNullException(nameof(user));
            _importMonitor = importMonitor ?? throw new ArgumentNullException(nameof(importMonitor));
            _statistics = statistics ?? throw new ArgumentNullException(nameof(statistics));
            _userId = userId;
            _dbAccessInternalDocument = dbAccessInternalDocument ?? throw new ArgumentNullException(nameof(dbAccessInternalDocument));
            _dbAccessItemResultExport = dbAccessItemResultExport ?? throw new ArgumentNullException(nameof(dbAccessItemResultExport));
        }

        public void CheckAndProcessPossibleOrphanedDocument(
            InternalDocument document,
            Dictionary<string, OrphanedFolderData> orphanedFoldersStructure,
            IDictionary<string, string> treeFolderIds)
        {
            ThrowIf.Argument.IsNull(document, nameof(document));
            ThrowIf.Argument.IsNull(orphanedFoldersStructure, nameof(orphanedFoldersStructure));
            ThrowIf.Argument.IsNull(treeFolderIds, nameof(treeFolderIds));

            if (document.IsFolder)
            {
                // A folder is orphaned when its original location is itself a key of the orphaned
                // structure; a null location is looked up as the empty string.
                document.IsOrphaned = orphanedFoldersStructure.Keys
                    .Contains(document.OriginalLocation ?? string.Empty);
            }
            else
            {
                // A file is orphaned when every parent is an orphaned folder or the tree check
                // says so; a file with no parents counts as orphaned, since All over an empty list
                // is true.
                document.IsOrphaned = document.ParentFolders
                    .All(parentFolderId => orphanedFoldersStructure.Keys.Contains(parentFolderId)) ||
                        DocumentOrphanedUtils.CheckIsDocumentOrphaned(treeFolderIds, document.ParentFolders);
            }

            if (document.IsOrphaned)
            {
                _log.Trace("Document {0} belongs to an orphaned folder structure.", document.Id);
                ProcessOrphanedDocument(document, orphanedFoldersStructure);
            }
        }

        private string GetParentOrphanedFolderId(string orphanedFolderId, Dictionary<string, OrphanedFolderData> orphanedFoldersStructure)
        {
            string parentId = string.Empty;

            // Only a folder that exists in the structure and is flagged for the authenticated user
            // may act as the parent; anything else, including a null or empty id, falls back to
            // the orphaned root id.
            if (!string.IsNullOrEmpty(orphanedFolderId) && orphanedFoldersStructure.TryGetValue(orphanedFolderId, out OrphanedFolderData data)
                && data.IsAuthenticatedUser)// Only the top folder created by import user can be move as Root folder
            {
                parentId = orphanedFolderId;
            }

            if (string.IsNullOrEmpty(parentId))
            {
                parentId = DocumentOrphanedUtils.OrphanedRootId;
            }

            return parentId;
        }

        private string BuildOrphanedFolderName(bool startInOrphaned, string orphanedFolderId, Dictionary<string, OrphanedFolderData> orphanedFoldersStructure)
        {
            // Maps a folder id to its display name and rank; higher ranks come earlier in the
            // joined path.
            var fileNamesByFolderIds = new Dictionary<string, (string, int)>();

            // In FileVersionsAsRevisions mode orphaned documents might have no folder structure 
            // In that case, the orphanedFolderId could not be in the dictionary
            OrphanedFolderData folderData = null;
            // When starting inside an orphaned folder the walk begins at its parent, and an id
            // missing from the structure adds no chain at all; otherwise the walk starts at the
            // given id.
            bool startFolderChain = startInOrphaned && orphanedFoldersStructure.TryGetValue(orphanedFolderId, out folderData);
            if (startFolderChain)
            {
                ProcessPathFolders(folderData.ParentId, ref fileNamesByFolderIds, ref orphanedFoldersStructure);
            }
            else if (!startInOrphaned)
            {
                ProcessPathFolders(orphanedFolderId, ref fileNamesByFolderIds, ref orphanedFoldersStructure);
            }

            // The orphaned folder and then the optional top-level folder take the next two ranks,
            // so they lead the path. Example: a chain with ranks x=0, p1=1, p2=2 yields the ranks
            // orphaned=3 and top=4, giving the path top/orphaned/p2/p1/x.
            fileNamesByFolderIds[GetOrphanedFolderInternalId()] = (OrphanedFolderName, fileNamesByFolderIds.Count);
            if (!string.IsNullOrEmpty(_configuration.SharePointTopLevelFolder))
            {
                string path = MessageLabelHelper.GetReplacedTopLevelFolder(_configuration, _user);
                fileNamesByFolderIds[TopLevelFolderId] = (path, fileNamesByFolderIds.Count);
            }

            return string.Join(Constants.FolderSeparator, fileNamesByFolderIds.Values.OrderByDescending(x => x.Item2).Select(x => x.Item1));
        }

        private string GetOrphanedFolderId()
        {
            if (string.IsNullOrEmpty(_orphanedFolderId))
            {
                if (string.IsNullOrEmpty(_configuration.SharePointTopLevelFolder))
                {
                    _orphanedFolderId = OrphanedFolderName;
                }
                else
                {
                    // With a top-level folder configured the id is a path of that folder's name,
                    // the separator and the orphaned folder name.
                    _orphanedFolderId = GetTopLevelFolderName() + Constants.FolderSeparator + OrphanedFolderName;
                }
            }

            return _orphanedFolderId;
        }

        public string GetTopLevelFolderName()
        {
            if (string.IsNullOrEmpty(_topLevelFolderName))
            {
                _topLevelFolderName = MessageLabelHelper.GetReplacedTopLevelFolder(_configuration, _user);
            }

            return _topLevelFolderName;
        }

        private string GetTopLevelFolderId()
        {
            if (string.IsNullOrEmpty(_topLevelFolderId))
            {
                _topLevelFolderId = FolderUtils.GenerateTopLevelFolderId(_configuration, _user);
            }

            return _topLevelFolderId;
        }

        private string GetOrphanedFolderInternalId()
        {
            if (string.IsNullOrEmpty(_orphanedFolderInternalId))
            {
                _orphanedFolderInternalId = DocumentOrphanedUtils.BuildOrphanedFolderId(_userId);
            }

            return _orphanedFolderInternalId;
        }

        /// <summary>
        /// Saves the orphaned folder record once per instance; it has no size or content hash and
        /// an empty byte array for content.
        /// </summary>
        private void EnsureOrphanedFolderIdCreatePhysicalFolder()
        {
            lock (_syncLock)
            {
                if (_isOrphanedFolderCreated)
                {
                    return;
                }

                var folder = new InternalDocument(_configuration, _userId, _dbAccessInternalDocument)
                {
                    Id = GetOrphanedFolderInternalId(),
                    OriginalLocation = DocumentOrphanedUtils.OrphanedRootId,
                    Title = OrphanedFolderName,
                    FileName = OrphanedFolderName,
                    IsFolder = true,
                    IsOwnDocument = true,
                    UserId = _userId,
                    Hash = string.Empty,
                    MimeType = Defaults.FolderMimeType,
                    FileSize = 0,
                    SourceContentHash = string.Empty,
                    TargetFileHash = string.Empty,
                    TargetFileId = string.Empty,
                    Description = string.Empty,
                    Created = DocumentOrphanedUtils.GetOrphanedCreatedDate(),
                    LastModified = DateTimeUtility.EpochTime,
                    IsGoogleDocument = true,
                    FileBytes = new byte[0] // To avoid NPE when trying to create the file.
                };

                // With a top-level folder configured the orphaned folder is nested under it;
                // otherwise its single parent is the empty id.
                if (!string.IsNullOrEmpty(_configuration.SharePointTopLevelFolder))
                {
                    var topLevelFolderId = GetTopLevelFolderId();
                    folder.ParentFolders = new List<string>() { topLevelFolderId };
                    folder.FolderNames = new List<string>() { GetTopLevelFolderName() };
                }
                else
                {
                    folder.ParentFolders = new List<string>() { string.Empty };

                }

                // ProcessFolders being false means the import runs at folder level, so pending
                // stored ids are flushed before the save.
                bool processedInFolderLevel = !_importMonitor.ProcessFolders;
                if (processedInFolderLevel)
                {
                    //In Folder Level nested chained calls are not supported and DB insert complex queries are slower, so import monitor cache is bypassed
                    _importMonitor.ProcessStoredIds(_statistics, MessageType.Document);
                }
                // A false result leaves the flag unset and only logs a warning.
                _isOrphanedFolderCreated = folder.Save();

                if (_isOrphanedFolderCreated)
                {
                    var exportItemResult = new ItemResultExport
                    {
                        Id = folder.Id,
                        UserId = _userId,
                        DetailedType = MessageType.Document.ToString(),
                        Code = ItemResult.RESULT_SUCCESS,
                        Operation = (int)ItemResult.OperationType.Export,
                        Details = "Orphaned folder has been created: " + folder.Title,
                        Reason = ItemResult.STATUS_CREATED
                    };

                    _dbAccessItemResultExport.Save(exportItemResult);

                    // The orphaned folder is counted as one successfully exported document.
                    _statistics.DocumentExportSuccess++;

                    // ProcessFolders is switched on just for the CheckImport call, then stored ids
                    // are flushed again and the flag is restored to false.
                    if (processedInFolderLevel)
                    {
                        _importMonitor.ProcessFolders = true;
                    }

                    _importMonitor.CheckImport(folder.Id, 0, _statistics, MessageType.Document);

                    if (processedInFolderLevel)
                    {
                        _importMonitor.ProcessStoredIds(_statistics, MessageType.Document);
                        _importMonitor.ProcessFolders = false;
                    }

                    _log.Trace("Orphaned folder {0} has been created", folder);
                }
                else
                {
                    _log.Warn("Orphaned folder has NOT been created");
                }
            }
        }

        /// <summary>
        /// Walks up the ParentId chain from the given id. Each entry is keyed by the parent id it
        /// moves to and holds the current folder's name with an increasing counter, so the nearest
        /// folder gets 0. The walk stops at an empty parent, at an id missing from the structure,
        /// at a parent id already recorded (which ends cycles), or at a folder not owned by the
        /// authenticated user, which is left out.
        /// </summary>
        private static void ProcessPathFolders(
            string orphanedFolderId,
            ref Dictionary<string, (string, int)> fileNamesByFolderIds,
            ref Dictionary<string, OrphanedFolderData> orphanedFoldersStructure)
        {
            int counter = 0;
            while (!string.IsNullOrEmpty(orphanedFolderId))
            {
                if (orphanedFoldersStructure.TryGetValue(orphanedFolderId, out OrphanedFolderData data))
                {
                    // A null parent becomes the empty string, so the root-most name is stored
                    // under the empty key and the loop then ends.
                    orphanedFolderId = data.ParentId ?? string.Empty;

                    //Loop should stop as soon as a folder ID is found twice, the folder does not exist any more, or it has no parent anymore
                    if (fileNamesByFolderIds.ContainsKey(orphanedFolderId) || !data.IsAuthenticatedUser)
                    {
                        break;
                    }
                    fileNamesByFolderIds[orphanedFolderId] = (data.FolderName, counter);
                    ++counter;
                }
                else
                {
                    orphanedFolderId = string.Empty;
                }
            }
        }
    }
}
