/*
 * Exports one user's Dropbox files and folders into the migration pipeline. ProcessAccount and
 * ProcessAccountFailedItems both first call SetupProcessAccount, which gives the monitor its
 * stream and hash callbacks, stores the statistics object, binds ProcessItem and RegisterFolder as
 * delegates and builds the DropboxServiceReader for the user. A full run resolves the optional
 * documents folder, lets the reader walk the tree while calling back into ProcessItem and
 * RegisterFolder, and then hands the collected entries to the monitor, folders before files. The
 * folder cache is the shared state: a file only gets a parent id and inherited permissions if its
 * parent folder was registered before it. The retry path re-registers missing ancestor folders
 * before it processes each failed file again.
 */
using mireza.Common;
using mireza.Common.DI;
using mireza.Common.Extensions;
using mireza.Migration.Core;
using mireza.Migration.Core.CustomExceptions;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Dropbox.Models.V2;
using mireza.Migration.Report;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace mireza.Migration.Dropbox
{
    /// <summary>
    /// Exporta documentos e pastas do Dropbox de um usuário
    /// </summary>
    public class DropboxUserExporter : UserExporterBase
    {
        /// <summary>
        /// Created in ProcessUserInformation. It stays null when the user type is not handled or
        /// documents are disabled, and ProcessIdentities then does nothing.
        /// </summary>
        private DropboxServiceReader _dbx;
        private UserStatistics _statistics;
        /// <summary>
        /// Shared folder ids of team folders seen while the account is team owner.
        /// IsItemInSharedFolder matches an item's ParentSharedFolderId against this set.
        /// </summary>
        private readonly HashSet<string> _processedTeamFolder = new HashSet<string> { };

        /// <summary>
        /// Registered folders keyed case-insensitively by normalized path. It is seeded with a root
        /// entry so that items directly under "/" also find a parent id.
        /// </summary>
        private readonly Dictionary<string, DropboxListFolder.ListFolderEntry> _cacheFolders =
            new Dictionary<string, DropboxListFolder.ListFolderEntry>(StringComparer.OrdinalIgnoreCase)
            {
                { "/", new DropboxListFolder.ListFolderEntry() { Id = @"id:ZukQke2D9zwAAAAAAAALqg" } }
            };

        /// <summary>
        /// Both delegates are bound in SetupProcessAccount and handed to the reader, so its listing
        /// calls back into ProcessItem and RegisterFolder on this instance.
        /// </summary>
        private ProcessDropboxItemDelegate _processDropboxItem;
        private ProcessDropboxFolderDelegate _processDropboxFolder;
        /// <summary>
        /// Team member id of the exported user. ProcessItem compares it against each item's
        /// permission lists to decide direct access.
        /// </summary>
        private string _userTeamMemberId;


        /// <summary>
        /// Email taken from the init args. It selects team folder owner mode and is passed on to
        /// every DropboxFileExporter.
        /// </summary>
        private string _testUserEmail;

        static DropboxUserExporter()
        {
            // Runs once, when the type is first used, and assigns the static logger field declared
            // on the base class.
            UserExporterBase._logger = LogManager.GetLogger("DropboxPlugin");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DropboxUserExporter"/> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        public DropboxUserExporter(Configuration configuration) : base(configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Inicia a importação com base nas entradas do parametro
        /// </summary>
        private void ProcessUserInformation()
        {
            // Only these three user types get a reader, and only when ProcessDocuments is set.
            if (_user.ObjectType == UserType.User ||
                _user.ObjectType == UserType.DropboxAccount ||
                _user.ObjectType == UserType.TeamSpaceFolder)
            {
                if (_user.ProcessDocuments)
                {
                    _logger.Debug("ProcessUserInformation");
                    var args = new DropboxServiceInitArgs(_configuration, _user.ExportName);
                    _dbx = new DropboxServiceReader(_configuration, args);

                    _testUserEmail = args.UserEmail;

                    // The user is treated as team folder owner when the configured owner export
                    // equals the user's email, ignoring case. SetUp receives that flag.
                    var isTeamFolder =
                        _configuration.DropboxTeamFolderOwnerExport.Equals(_testUserEmail,
                            StringComparison.InvariantCultureIgnoreCase);

                    _dbx.SetUp(_testUserEmail, isTeamFolder);

                    // Captured once, after SetUp, so that later permission checks in ProcessItem
                    // use this value.
                    _userTeamMemberId = _dbx.UserTeamMemberId;
                }
            }
        }

        protected override void ProcessAccount(UserStatistics statistics)
        {
            SetupProcessAccount(statistics);
            // ProcessIdentities runs through the base class's RetryWrapperFunc with the statistics
            // stored by the setup step.
            RetryWrapperFunc(ProcessIdentities, _statistics);
        }

        /// <summary>
        /// Has to run before any processing, because ProcessItem, the reader and the delegates all
        /// depend on the fields set here.
        /// </summary>
        private void SetupProcessAccount(UserStatistics statistics)
        {
            if (_monitor != null)
            {
                // The monitor pulls file contents and refreshed hashes through these two
                // callbacks.
                _monitor.SourceStreamGetter = GetStream;
                _monitor.GetRefreshedFileHash = GetRefreshedFileSha256;
            }

            _statistics = statistics;

            _processDropboxItem = ProcessItem;
            _processDropboxFolder = RegisterFolder;

            ProcessUserInformation();
        }

        protected override void ProcessAccountFailedItems(UserStatistics statistics)
        {
            SetupProcessAccount(statistics);

            IEnumerable<FailedItemRetry> failedItems =
                GetFailedItemManager()
                    .GetFailedItems(_configuration, _user.ImportName, MessageType.Document, _user.ExportName);

            if (failedItems.IsNullOrEmpty())
            {
                _logger.Debug("No failed items for retry to export {user}", _user.ImportName);
                return;
            }

            // Resolves the documents folder first, so that when DocumentsPath is set that folder
            // is registered in the cache before any failed item is looked at.
            DropboxExportEntries entry = GetUsersFolderEntry(string.Empty);

            if (entry == null)
            {
                throw new DropboxExporterException("GetUsersFolderEntry refuses to return value!");
            }

            // One args object is reused for every failed item. Entry is set before each reader
            // call, and FolderPath is replaced with the file's display path just before the file
            // itself is processed.
            var args = new DropboxProcessItemArgs(_processDropboxItem, _processDropboxFolder,
                _dbx.AdminTeamMemberId)
            {
                FolderPath = entry.FolderPath,
                FolderDepth = entry.FolderDepth,
                HasAlternateRoot = entry.HasAlternateRoot,
                Items = entry.ExportedItems
            };

            // Set when an ancestor folder fails. The error is then labelled "Folder" and rethrown,
            // which ends the whole retry run instead of moving on to the next item.
            var failedParents = false;

            foreach (FailedItemRetry failedItem in failedItems)
            {
                ItemResultExport onedriveResult =
                    ItemExporterBase.GetItemResultExport(_configuration, failedItem.Id, _user.ImportName,
                        MessageType.Document);

                onedriveResult.FailedItem = failedItem;

                var parents = new List<string>();

                try
                {
#pragma warning disable CS0618 // Type or member is obsolete
                    // Failed items whose source ids yield no document id are skipped without any
                    // result being recorded.
                    if (!DropboxFailedItemHelper.GetDocumentId(failedItem.SourceIds, out string docId))
                    {
                        continue;
                    }
#pragma warning restore CS0618 // Type or member is obsolete

                    DropboxListFolder.ListFolderEntry fileInfo = _dbx.GetFileInformation(docId);

                    if (fileInfo == null)
                    {
                        throw new DropboxExporterException(docId + " has failed to return information!");
                    }

                    // Each ancestor is inserted at index 0, so the list ends up ordered outermost
                    // first. The loop stops when the helper returns an empty path or "/".
                    string parent = fileInfo.ParentPath;

                    parents.Insert(0, parent);

                    while (true)
                    {
                        mireza.Migration.Core.PathHelper.GetParentPathTrimmed(parent, out parent);

                        if (string.IsNullOrEmpty(parent) || "/".Equals(parent))
                        {
                            break;
                        }

                        parents.Insert(0, parent);
                    }

                    // The query is lazy, so each ancestor is checked against the cache only when
                    // the loop reaches it, after the earlier ancestors have had their turn. The
                    // root is skipped because it is pre-seeded.
                    IEnumerable<string> allFoldersNotInCache =
                        parents.Where(l =>
                            !string.IsNullOrEmpty(l)
                            && !_cacheFolders.ContainsKey(ListingHelpers.NormalizePath(l))
                            && !"/".Equals(l)); //Skip if is in cache

                    foreach (string folder in allFoldersNotInCache)
                    {
                        try
                        {
                            // The folder's metadata is read with the admin member id and the team
                            // spaces root. It is then fed through the reader like any listed
                            // entry, so it is registered and exported before its children.
                            args.Entry = _dbx.GetMetadata(folder, true, true, _dbx.AdminTeamMemberId,
                                _dbx.TeamSpacesPathRoot);

                            //Invoke the folder to process as a normal process
                            _dbx.ProcessItem(args);
                        }
                        catch (Exception)
                        {
                            failedParents = true;
                            throw;
                        }
                    }

                    // Only after every missing ancestor has been handled is the file itself
                    // processed.
                    args.Entry = fileInfo; //Overwrite it
                    args.FolderPath = fileInfo.PathDisplay; //Overwrite it

                    _dbx.ProcessItem(args);
                }
                catch (Exception err)
                {
                    // A file failure is counted and saved and the loop goes on to the next item. A
                    // parent folder failure is rethrown after it has been saved.
                    _statistics.DocumentExportFailure++;
                    onedriveResult.Details = (failedParents ? "Folder" : "Document") +
                                             " Failed to export: " + err.Message;

                    ItemExporterBase.SaveItemError(onedriveResult, failedItem.Id, MessageType.Document, err);

                    if (failedParents)
                    {
                        throw;
                    }
                }
            }

            // After all retries, the items held by args, which started as the documents folder
            // entries, go to the monitor.
            DropboxDocumentFilesAndFolders(args.Items);
        }

        /// <summary>
        /// Ignores the argument whenever the user has a DocumentsPath. That path is given a leading
        /// slash if it lacks one, and its folder is processed before any listing.
        /// </summary>
        private DropboxExportEntries GetUsersFolderEntry(string documentsPath)
        {
            bool checkDocumentPath = false;

            if (!string.IsNullOrEmpty(_user.DocumentsPath))
            {
                documentsPath = _user.DocumentsPath;

                if (!documentsPath.StartsWith("/"))
                {
                    documentsPath = "/" + documentsPath;
                }

                checkDocumentPath = true;
            }

            List<DropboxListFolder.ListFolderEntry> exportedItems = new List<DropboxListFolder.ListFolderEntry>();

            // Counts the path segments after the first. For example, "/Team/Docs/Reports" splits
            // into three segments, and skipping one leaves 2. An empty path gives 0.
            int subFolderCount = documentsPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Skip(1)
                .Count();

            if (_dbx.IsTeamSpaceAccount)
            {
                _logger.Trace("API Request Account");
            }
            else
            {
                _logger.Trace("API Request ListFolder_passing _dbx._adminTeamMemberId as null");
            }

            // Becomes false only when ProcessItem rejects the documents folder itself, that is
            // when it is filtered, already migrated or skipped. ProcessIdentities then does not
            // list the folder's contents.
            bool continueProcess = true;

            if (checkDocumentPath)
            {
                /*
                 * https://www.dropbox.com/developers/documentation/http/documentation#sharing-get_folder_metadata


                 * optional team_folder_id: Please specify if the path is a folder in a Dropbox Team Folder.  String(pattern="[-_0-9a-zA-Z:]+")
                 * actions is return Include the sharing_info field if the file or folder is part of a team folder or in a shared folder; otherwise, this field is not set. shared_folder_id pattern="[-_0-9a-zA-Z:]+"
                 *
                 * return = As in:
                 * https://www.dropbox.com/developers/documentation/http-preview/files#get_metadata-using-req
                 *  "active_shared_link": OPTIONAL:
                 *
                 *
                 * teamMemberId => to decide which account is to be choosen.
                 */
                DropboxListFolder.ListFolderEntry entry = _dbx.GetMetadata(documentsPath, true, true, _dbx.AdminTeamMemberId, _dbx.TeamSpacesPathRoot);

                // Pegar subfolder 
                var parentSharedFolderId = entry?.SharingInfo?.SharedFolderId ??
                                           entry?.SharingInfo?.ParentSharedFolderId;

                // When the path lies inside a shared folder, that folder's metadata supplies the
                // team folder flags. They are copied onto the entry, and ProcessItem uses them for
                // its skip decisions.
                if (!string.IsNullOrEmpty(parentSharedFolderId))
                {
                    //This path needs a sharedfolder path.

                    DropboxFolderMetadata metadata =
                        _dbx.GetFolderMetadata(parentSharedFolderId, _dbx.AdminTeamMemberId);

                    if (metadata != null)
                    {
                        entry.IsInsideTeamFolder = metadata.IsInsideTeamFolder;
                        entry.IsTeamFolder = metadata.IsTeamFolder;
                    }
                }

                if (entry == null)
                {
                    throw new ArgumentNullException("Entry is null");
                }

                // The documents path must be a folder, or the run throws. The folder is registered
                // before ProcessItem so that its children can resolve their parent id.
                if ("folder".Equals(entry.Tag))
                {
                    //Update subfolders depth path.
                    _dbx.UpdateFolderPath(entry, subFolderCount);

                    RegisterFolder(entry);

                    if (ProcessItem(entry))
                    {
                        exportedItems.Add(entry);
                    }
                    else
                    {
                        continueProcess = false;
                    }
                }
                else
                {
                    throw new DropboxExporterException("Path module document is not set or is not a folder.");
                }
            }

            // Callers read FolderPath, FolderDepth, HasAlternateRoot, ContinueExport and
            // ExportedItems from this result.
            return new DropboxExportEntries(documentsPath, exportedItems, subFolderCount, continueProcess, checkDocumentPath);
        }

        protected override void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics)
        {
            // For an Exchange web services import, exactly one of ProcessDocuments and
            // ProcessSites must be set. With no import platform, or a cloud storage import,
            // ProcessDocuments is required. Every other platform is rejected.
            if (_configuration.IsExchangeWsImport())
            {
                if (_user.ProcessDocuments && _user.ProcessSites)
                {
                    throw new DropboxExporterException(
                        "Is not possible to export documents AND folders on the same process. Please choose between one setting.");
                }

                if (!_user.ProcessDocuments && !_user.ProcessSites)
                {
                    throw new DropboxExporterException("Please set the source to ExchangeOnline or Dropbox");
                }
            }
            else if (_configuration.MigrationPlatformImport == MigrationPlatformImport.None ||
                     _configuration.IsCloudStorageImport())
            {
                if (!_user.ProcessDocuments)
                {
                    throw new DropboxExporterException(
                        $"For {MigrationPlatformImport.Dropbox} please use {nameof(_user.ProcessDocuments)}.");
                }
            }
            else
            {
                throw new DropboxExporterException("Dropbox plugin can only process documents.");
            }
        }

        private void ProcessIdentities()
        {
            // With no reader the user is either of another type or has documents disabled, so
            // there is nothing to export.
            if (_dbx == null)
            {
                return;
            }

            _statistics.UpdateStatus("Processing documents", MigrationState.InProgress);

            // The top-level folder is handled before the documents folder is resolved and before
            // the tree is listed.
            FolderUtils.ProcessTopLevelFolder(
                _configuration,
                _monitor,
                _statistics,
                _user,
                DocumentLocationType.Dropbox);

            DropboxExportEntries entry = GetUsersFolderEntry(string.Empty);

            if (entry == null)
            {
                throw new DropboxExporterException("GetUsersFolderEntry refuses to return value!");
            }

            // The full listing runs only when the documents folder was accepted or when no
            // documents path is set. Entries returned by the reader are appended after the
            // documents folder.
            if (entry.ContinueExport)
            {
                entry.ExportedItems.AddRange(
                    _dbx.GetUsersFoldersFiles(string.Empty, _processDropboxItem, _processDropboxFolder,
                        entry.FolderPath, entry.HasAlternateRoot, entry.FolderDepth, _dbx.AdminTeamMemberId,
                        false, _dbx.TeamSpacesPathRoot, _dbx.IsTeamSpaceAccount, true));
            }

            DropboxDocumentFilesAndFolders(entry.ExportedItems);
        }

        private void DropboxDocumentFilesAndFolders(List<DropboxListFolder.ListFolderEntry> items)
        {
            // Folders are passed first and files second. The folder pass also switches off
            // ProcessFolders on the monitor once its ids have been stored.
            DropboxDocumentFilesAndFolders(items.Where(x => "folder".Equals(x.Tag)).ToList(), true);
            DropboxDocumentFilesAndFolders(items.Where(x => !"folder".Equals(x.Tag)).ToList(), false);
        }

        public IDisposableSourceStream GetStream(DisposableStreamGetterOptions options = null)
        {
            // Each call reserves a new temporary file name. The FileSourceStream then calls the
            // lambda to download the requested byte range into that file.
            string tempFileName = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName);

            return new FileSourceStream(tempFileName,
                (document, position, length) => _dbx.GetDropboxStream(document, position, length, tempFileName, 0));
        }

        public FileHashRefresh GetRefreshedFileSha256(string originalLocation)
        {
            // Throws when the entry is missing or carries no size, so only entries with a size can
            // have their hash refreshed.
            DropboxListFolder.ListFolderEntry fileInfo = _dbx.GetFileInformation(originalLocation);

            if (fileInfo == null || !fileInfo.Size.HasValue)
            {
                throw new DropboxExporterException("Unable to get the file information.");
            }

            return new FileHashRefresh { Hash = fileInfo.Hash, FileSize = fileInfo.Size.Value };
        }

        /// <summary>
        /// Realiza o processamento dos arquivos do Dropbox para importação
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="updateFolders"></param>
        private void DropboxDocumentFilesAndFolders(List<DropboxListFolder.ListFolderEntry> items, bool updateFolders)
        {
            foreach (DropboxListFolder.ListFolderEntry entry in items)
            {
                // Uses the same "id\importName" key as ProcessItem, so that the monitor matches
                // these entries to the results saved earlier.
                string sourceId = entry.Id + @"\" + _user.ImportName;
                _monitor?.CheckImport(sourceId, 0L, _statistics, MessageType.Document);
            }

            if (_monitor != null)
            {
                _monitor.ProcessStoredIds(_statistics, MessageType.Document);

                if (updateFolders)
                {
                    // Cleared only after the folder pass, so the file pass that follows runs with
                    // ProcessFolders off.
                    _monitor.ProcessFolders = false;
                }
            }
        }

        /// <summary>
        /// Returns true only when the item was queued for export. The reader calls it through the
        /// delegate, and GetUsersFolderEntry calls it directly for the documents folder.
        /// </summary>
        internal bool ProcessItem(DropboxListFolder.ListFolderEntry item)
        {
            bool isFolder = "folder".Equals(item.Tag);

            var sourceId = item.Id + @"\" + _user.ImportName;

            var filter = DocumentFilter.GetDocumentToFilter(
                sourceId,
                _user.ImportName,
                isFolder,
                item.Name,
                item.ServerModified,
                item.ServerModified);

            // Items rejected by the document rules return false without any result record being
            // saved.
            if (!DocumentFilter.CheckDocumentRules(_configuration, filter))
            {
                return false;
            }

            var containsUser = false;
            var containsGroup = false;
            var processItem = false;

            // Fills in member emails before the permission checks read the user lists.
            FixRootFolderParentName(item);

            //Get ParentFolder ID so we can access the permission.
            if (_cacheFolders.ContainsKey(item.ParentPath))
            {
                // The parent id comes from the cache entry found under ParentPath. A file with no
                // permission lists of its own gets new lists copied from the parent's, so the
                // parent's lists are never shared with it.
                item.ParentFolderId = _cacheFolders[item.ParentPath].Id;

                if (item.Tag.Equals("file") && _cacheFolders.ContainsKey(item.ParentPath))
                {
                    DropboxListFolder.ListFolderEntry parent = _cacheFolders[item.ParentPath];

                    if (item.Users == null && parent.Users != null)
                    {
                        item.Users = new List<DropboxListMembers.UserDetail>(parent.Users);
                    }

                    if (item.Groups == null && parent.Groups != null)
                    {
                        item.Groups = new List<DropboxListMembers.GroupDetail>(parent.Groups);
                    }

                    if (item.Invitees == null && parent.Invitees != null)
                    {
                        item.Invitees = new List<DropboxListMembers.InviteeDetail>(parent.Invitees);
                    }
                }
            }

            if (item.Users != null)
            {
                // Direct access means some user entry tagged "user" has the exported user's team
                // member id.
                containsUser =
                    item.Users.Any(i => i.AccessType != null && i.AccessType.Tag.Equals("user") && i.User != null && i.User.TeamMemberId != null &&
                                        i.User.TeamMemberId.Equals(_userTeamMemberId));

                // Matches on the team member id alone, whatever the access tag. It is therefore
                // always true whenever direct access is true.
                containsGroup = item.Users.Any(i => i.User != null && i.User.TeamMemberId != null && i.User.TeamMemberId.Equals(_userTeamMemberId));
            }

            // Group membership is checked only when no user entry matched and the member profile
            // has at least one group.
            if (item.Groups != null && containsGroup == false)
            {
                if (_dbx.UserTeamMemberProfile == null ||
                    _dbx.UserTeamMemberProfile.Groups == null ||
                    _dbx.UserTeamMemberProfile.Groups.Count <= 0)
                {
                    // No groups to check
                }
                else
                {
                    DropboxListMembers.GroupDetail groupResult =
                        item.Groups.FirstOrDefault(i => _dbx.UserTeamMemberProfile.Groups.Contains(i.Group.GroupId));

                    if (groupResult != null)
                    {
                        containsGroup = true;

                        _logger.Debug("Id {id} is in user group {groupDetail}", item.Id, groupResult);
                    }
                }
            }

            // Check if is part of a Shared folder.
            if (item.SharingInfo != null)
            {
                // The item's own shared folder id is preferred over its parent's. If both are
                // empty, the item cannot be placed and processing throws.
                string sharedFolderId;

                if (!string.IsNullOrEmpty(item.SharingInfo.SharedFolderId))
                {
                    sharedFolderId = item.SharingInfo.SharedFolderId;
                }
                else if (!string.IsNullOrEmpty(item.SharingInfo.ParentSharedFolderId))
                {
                    sharedFolderId = item.SharingInfo.ParentSharedFolderId;
                }
                else
                {
                    throw new DropboxExporterException(
                        "Item has sharing details but Shared folder ids are empty.\r\nPlease report this at support@migration-vendor.example");
                }

                // For a team owner, the ids of team folders are recorded so that later items under
                // them count as being in a shared folder.
                if (_dbx.IsTeamOwner)
                {
                    if (item.IsTeamFolder || item.IsInsideTeamFolder)
                    {
                        if (!_processedTeamFolder.Contains(sharedFolderId))
                        {
                            _processedTeamFolder.Add(sharedFolderId);
                        }
                    }
                }
            }

            // An item without sharing info is treated as belonging directly to the user.
            if (item.SharingInfo == null)
            {
                containsUser = true;
            }

            _logger.Debug("Get Item [{item}] Direct access is [{containsUser}] or indirect by Group [{containsGroup}] or Folder [{isInSharedFolder}]",
                 item.PathDisplay, containsUser, containsGroup, IsItemInSharedFolder(item));

            // Process 
            var fileName = ListingHelpers.ComputeEntryHash(item);

            // Only files can be forced by size. Folders never enter the history check.
            var forceRemigrationOfModifiedDocument =
                !isFolder && FileUtils.ForceRemigrationOverSize(_configuration, sourceId, item.Size.GetValueOrDefault());

            // A file that has migration history is compared against the stored version. If it is
            // not forced, it is recorded as already migrated and false is returned, so it is never
            // exported twice.
            if (!forceRemigrationOfModifiedDocument && !isFolder &&
                DIProvider.Resolve<IMigrationHistoryWorkerManager>()
                    .HadHistoryResult(_configuration, _user.ImportName, sourceId, out string historyVersion))
            {
                forceRemigrationOfModifiedDocument = FileUtils.ForceRemigration(_configuration, sourceId,
                    historyVersion, fileName, item.Size.GetValueOrDefault(), isFolder,
                    !_user.DocumentsDestinationPath.Equals(string.Empty), item.ParentPath == "/");

                if (!forceRemigrationOfModifiedDocument)
                {
                    _logger.Debug("Already Migrated {id}", sourceId);

                    ItemResult.SaveAlreadyMigratedResult(
                        _configuration,
                        _statistics,
                        sourceId,
                        _user.ImportName,
                        MessageType.Document,
                        message: "Already migrated / skipped!");

                    return false;
                }

                _logger.Debug("Re remigrate modified item {id} {fileName} {version}", sourceId, fileName,
                    historyVersion);
            }

            ItemResultExport dropboxResult =
                ItemExporterBase.GetItemResultExport(_configuration, sourceId, _user.ImportName, MessageType.Document);

            dropboxResult.Details = (isFolder ? "Folder" : "Document") + " to be exported " + item.PathDisplay;

            // Folders get no retry record. Files get one carrying their document id, which
            // ProcessAccountFailedItems later reads back through GetDocumentId.
            dropboxResult.FailedItem = isFolder ? (FailedItemRetry)null : GetFailedItemManager()
                .CreateFailedItemRetry(_configuration, _user.ImportName, sourceId, MessageType.Document,
                    DropboxFailedItemHelper.CreateDocumentId(item.Id), _user.ExportName);

            try
            {
                // Export rule: direct access is exported first. Otherwise a team owner exports
                // items in shared folders. Group-only items outside team folders, team folder
                // items and everything else are skipped, and processItem stays false for them.
                if (containsUser)
                {
                    _logger.Debug("Process {item} [{id}] - No filters", item.PathDisplay, sourceId);

                    processItem = ProcessItem(item, isFolder, sourceId, processItem, fileName,
                        forceRemigrationOfModifiedDocument, dropboxResult);
                }
                else if ((IsItemInSharedFolder(item) && _dbx.IsTeamOwner))
                {
                    _logger.Debug("Process {item} [{id}] - Team owner's in files and folders from a shared folder",
                        item.PathDisplay, sourceId);

                    processItem = ProcessItem(item, isFolder, sourceId, processItem, fileName,
                        forceRemigrationOfModifiedDocument, dropboxResult);
                }
                else if (containsGroup && (!containsUser) && !item.IsInsideTeamFolder && !item.IsTeamFolder)
                {
                    _logger.Debug("Skiping {itemType} from group {item} [{id}]", isFolder ? "folder" : "file", item.PathDisplay, sourceId);
                }
                else if (item.IsInsideTeamFolder || item.IsTeamFolder)
                {
                    _logger.Debug("Skiping {item} Item at Team folder [{id}]", item.PathDisplay, sourceId);
                }
                else
                {
                    _logger.Warn("Skiping {item} [{id}] - Contains User {containsUser} Group {containsGroup} IsInTeamFolder {isInTeamFolder}",  item.PathDisplay, sourceId, containsUser,  containsGroup,(item.IsInsideTeamFolder || item.IsTeamFolder));
                }
            }
            catch (Exception err)
            {
                // Every failure is counted and saved. Folder errors, thread join timeouts and
                // inner FailMigrationException errors are rethrown, while other file errors are
                // absorbed and the method returns false.
                _statistics.DocumentExportFailure++;

                ItemExporterBase.SaveItemError(dropboxResult, sourceId, MessageType.Document, err);

                if (isFolder)
                {
                    throw;
                }

                if (err is ThreadJoinTimeoutIsOverException)
                {
                    throw;
                }

                if (err?.InnerException is mireza.Common.Exceptions.FailMigrationException)
                {
                    throw;
                }
            }

            return processItem;
        }

        /// <summary>
        /// Any team folder item counts as shared. Other items count only when their
        /// ParentSharedFolderId was recorded earlier, and a null id gives false because only
        /// non-empty ids are ever added.
        /// </summary>
        private bool IsItemInSharedFolder(DropboxListFolder.ListFolderEntry item)
        {
            if (!item.IsInsideTeamFolder && !item.IsTeamFolder)
            {
                return _processedTeamFolder.Contains(item.SharingInfo?.ParentSharedFolderId);
            }

            return true;
        }

        /// <summary>
        /// The processItem argument comes in false and becomes true only when ProcessEntry accepts
        /// the item. The processor is disposed even when it throws, and the exception then reaches
        /// the caller's catch.
        /// </summary>
        private bool ProcessItem(DropboxListFolder.ListFolderEntry item, bool isFolder, string sourceId,
            bool processItem, string fileName, bool forceRemigrationOfModifiedDocument, ItemResultExport dropboxResult)
        {
            var processor = new DropboxFileExporter(_configuration, _user, sourceId, MessageType.Document);

            try
            {
                if (processor.ProcessEntry(item, _statistics, isFolder, _testUserEmail, fileName,
                    forceRemigrationOfModifiedDocument, dropboxResult.FailedItem))
                {
                    // The result is saved and the success counted only for accepted entries.
                    dropboxResult.Save();
                    _statistics.DocumentExportSuccess++;
                    _logger.Debug("{name} added to process queue", item.Name);
                    processItem = true;
                }
            }
            finally
            {
                processor.Dispose();
            }

            return processItem;
        }

        private void FixRootFolderParentName(DropboxListFolder.ListFolderEntry item)
        {
            // Unless sharing is set to leave emails out, each user's email is filled in from the
            // team member map. Ids missing from the map leave the email unchanged.
            if (item.Users != null && _configuration.DropboxDocumentSharingType != DocumentEmailSharingType.DontIncludeEmail)
            {
                foreach (DropboxListMembers.UserDetail user in item.Users)
                {
                    if (user.User.TeamMemberId != null)
                    {
                        if (_dbx.TeamUsers.ContainsKey(user.User.TeamMemberId))
                        {
                            user.User.MemberEmail = _dbx.TeamUsers[user.User.TeamMemberId];
                        }
                    }
                    else
                    {
                        _logger.Debug("Could not determine owner of {item}", user.User);
                    }
                }
            }
        }

        /// <summary>
        /// Testars the connection.
        /// </summary>
        public void TestConnection()
        {
            // Builds a minimal document-only user from the test export name and creates the
            // reader, which also exercises the connection setup.
            _user = new UserConfiguration(_configuration)
            {
                ExportObjectType = UserType.User,
                ProcessDocuments = true,
                ExportName = _configuration.DropboxTestUserNameExport
            };

            ProcessUserInformation();
        }

        public void TestAsUser()
        {
            // Needs _dbx to exist already, for example after TestConnection. It lists the root
            // with no callbacks.
            _dbx.GetUsersFoldersFiles(string.Empty, null, null, string.Empty, false, 0, null, true, null, false, false);
        }

        internal void RegisterFolder(DropboxListFolder.ListFolderEntry item)
        {
            // The first registration for a path wins, and later duplicates are ignored, so the
            // pre-seeded root entry is never replaced.
            if (!_cacheFolders.ContainsKey(ListingHelpers.NormalizePath(item.PathLower)))
            {
                _cacheFolders.Add(ListingHelpers.NormalizePath(item.PathLower), item);
            }
        }

        public delegate void ProcessDropboxFolderDelegate(DropboxListFolder.ListFolderEntry item);

        public delegate bool ProcessDropboxItemDelegate(DropboxListFolder.ListFolderEntry item);
    }
}
