/*
 * Moves source documents and folders, recorded in a local database, into a Dropbox member folder
 * or team space through an IDropboxServiceWriter. InitializeFolders loads users and groups, builds
 * the client and its path root, resolves the property template id and hands the folder listing to
 * the writer; the upload and folder paths all use the client and template id it sets.
 * MigrateDocuments either registers folders and creates them in batches, with a background
 * consumer of folderBatchRequestAdd creating them one at a time, or uploads files on worker
 * threads and queues each open upload session for a consumer that commits them in batches. Failed
 * commits go to a second queue that is finished one by one, and DrainQueues closes both file
 * queues and waits for their consumers to signal. Outcomes are written through ItemResultsHelper,
 * and source ACLs are mirrored as Dropbox file members or shared-folder members.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;

using NLog;

using mireza.Common;
using mireza.Common.Database;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Report;

using Dropbox.Api;
using Dropbox.Api.Async;
using Dropbox.Api.Files;
using Dropbox.Api.Sharing;
using Dropbox.Api.Team;
using Dropbox.Api.FileProperties;
using Dropbox.Api.Common;

using MoreLinq;

namespace mireza.Migration.Dropbox
{
    internal sealed class DropboxMigrator
    {
        /// <summary>
        /// Get the current type full name and declared logger
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);
        /// <summary>
        /// Maximum length of a single path part
        /// </summary>
        private const int MAX_LENGTH_PATH_PART = 255;
        /// <summary>
        /// Global configuration
        /// </summary>
        private readonly Configuration Configuration;
        /// <summary>
        /// Queue of uploaded but uncommitted sessions. ProcessDocument worker threads add to it,
        /// and ProcessFileRequestsAdd consumes it, grouping items into UploadSessionFinishBatch
        /// calls. DrainQueues closes it for adding; the consumer also closes it in its finally
        /// block.
        /// </summary>
        private readonly BlockingCollection<ChunkUploadResult> fileBatchRequestAdd = new BlockingCollection<ChunkUploadResult>();
        /// <summary>
        /// Queue of sessions whose commit must be repeated singly. It is filled when a whole batch
        /// commit throws in FinishUploadBatch and when an entry fails with too many write
        /// operations. ProcessDropboxSharingChanges is its only consumer.
        /// </summary>
        private readonly BlockingCollection<ChunkUploadResult> fileBatchRequestRetry = new BlockingCollection<ChunkUploadResult>();
        /// <summary>
        /// Folders to create one at a time. The key is the target Dropbox path and the value is the
        /// source OriginalLocation, the same pairs built in RegisterDocumentItems. Entries arrive
        /// when a batch entry hits too many write operations or when batch polling fails, and
        /// ProcessThreadFolderbatch drains them.
        /// </summary>
        private readonly BlockingCollection<KeyValuePair<string, string>> folderBatchRequestAdd = new BlockingCollection<KeyValuePair<string, string>>();
        /// <summary>
        /// Accessor for InternalDocument records, keyed by the raw import name; every result report
        /// and the folder and reprocess queries go through it.
        /// </summary>
        private readonly IDbAccess AccessDocs;
        /// <summary>
        /// Accessor for the InternalDropboxItem cache that links source items to Dropbox ids, paths
        /// and shared-folder data; it is read by target path and by InternalDocumentId.
        /// </summary>
        private readonly IDbAccess AccessDropboxItem;
        /// <summary>
        /// Cleans source paths. UploadDocument calls it under lockObject, and TruncateGetPath calls
        /// it before truncation.
        /// </summary>
        private readonly DropboxPathValidator PathValidator;

        /// <summary>
        /// True when the user record is of type Box. It switches the client to the admin's identity
        /// with a team root, allows writing into folders not owned by the user, and turns on folder
        /// sharing after folders are created or matched.
        /// </summary>
        private readonly bool IsBusiness;
        /// <summary>
        /// Comes from the isTeams argument. It forbids creating the per-user folder in the team
        /// space and is passed on to SaveFolders.
        /// </summary>
        private readonly bool UseAdmin;
        /// <summary>
        /// Import Name
        /// </summary>
        private readonly string myImportName;

        /// <summary>
        /// Source user record; its raw ImportName keys database access and result reports, while
        /// myImportName is the form used against Dropbox.
        /// </summary>
        private readonly UserConfiguration objUser;
        /// <summary>
        /// Statistics sink shared by all worker threads for status text and per-item results.
        /// </summary>
        private readonly UserStatistics statsManager;
        /// <summary>
        /// Admin email run through CheckCreateEmailAddress with the configured domain;
        /// InitializeFolders looks this key up in dictDropboxUsers and requires an admin with a
        /// team member id.
        /// </summary>
        private readonly string ProcessGuid;
        /// <summary>
        /// Single truncator reused for every folder; RegisterDocumentItems resets its MaxPathPart
        /// on each iteration because the member-suffix branch lowers it.
        /// </summary>
        private readonly PathTruncator pathTruncator = new PathTruncator();

        /// <summary>
        /// Template id
        /// </summary>
        private string TEMPLATE_ID;
        /// <summary>
        /// Guards the validation of a file path and the extraction of its name in UploadDocument,
        /// which several upload threads run at the same time.
        /// </summary>
        private object lockObject = new object();

        /// <summary>
        /// Team member id plus path root that every Dropbox call uses. It is set only in
        /// InitializeFolders and its helpers, so calls made before that see null.
        /// </summary>
        private DropboxClientArgs dropboxClient;
        /// <summary>
        /// Running count of started uploads, shown in the status text; worker threads increment it
        /// with Interlocked.
        /// </summary>
        private int updateCounter;

        /// <summary>
        /// Set once the two file consumer tasks are started, so later MigrateDocuments calls for
        /// files reuse the same consumers.
        /// </summary>
        private bool hasThreads;
        /// <summary>
        /// Tracks whether the folder consumer task is running. It is cleared when the folder queue
        /// is already completed so that a new folder run can start a consumer.
        /// </summary>
        private bool isFolderThreadStarted;

        /// <summary>
        /// Groups by source identifier, filled by CheckDropboxGroupAndUsers; a group ACL is only
        /// mapped when its identifier is a key here.
        /// </summary>
        private Dictionary<string, DropboxBasicGroup> dictDropboxGroups;
        private bool systemConfigured;
        /// <summary>
        /// True when any listed team folder is a team shared Dropbox. It selects the branch in
        /// GetDropboxEnterpriseAdmin that roots the client in the user's own shared folder.
        /// </summary>
        private bool? teamNamespace;
        private IDropboxServiceWriter processorDocuments;
        /// <summary>
        /// Members by email, filled by CheckDropboxGroupAndUsers and read for the admin check and
        /// for the member client.
        /// </summary>
        private Dictionary<string, DropboxBasicUser> dictDropboxUsers;
        /// <summary>
        /// Set by the retry consumer when it exits. It is created only when file threads start, so
        /// a null value makes DrainQueues skip the wait.
        /// </summary>
        private AutoResetEvent FinishedAddingPathEvent;
        /// <summary>
        /// Set by the batch-commit consumer after it has committed leftovers and closed both file
        /// queues; DrainQueues waits on it before it closes the retry queue.
        /// </summary>
        private AutoResetEvent FinishedAddingFileEvent;

        /// <summary>
        /// Signalled in the finally block of the folder consumer; MigrateDocuments waits on it
        /// after closing the folder queue.
        /// </summary>
        private readonly AutoResetEvent trackCompletedEvent = new AutoResetEvent(false);


        /// <summary>
        /// Constructor
        /// </summary>
        public DropboxMigrator(Configuration config, UserConfiguration user, UserStatistics stats, bool isTeams = false)
        {
            // All three arguments are required before anything else is derived, because
            // GetImportName reads objUser and Configuration.
            ThrowIf.Argument.IsNull(config, nameof(config));
            ThrowIf.Argument.IsNull(user, nameof(user));
            ThrowIf.Argument.IsNull(stats, nameof(stats));

            this.Configuration = config;
            this.objUser = user;
            this.statsManager = stats;

            // Must come after objUser and Configuration are assigned, since GetImportName reads
            // both.
            this.myImportName = this.GetImportName();
            // Only the Box user type counts as the business path; every other type takes the
            // member path in InitializeFolders.
            IsBusiness = objUser.ObjectType == UserType.Box;
            UseAdmin = isTeams;

            // The prefix is only added to the error text, so a Teams migration reports "team
            // member" in the message for an empty name.
            var userType = isTeams ? "team member" : string.Empty;

            // An empty derived name stops construction; the message depends on whether a business
            // email or a plain name was expected.
            ThrowIf.Argument.IsEmpty(this.myImportName, IsBusiness ? userType+" email cannot be empty" : userType+"Name cannot be empty");

            this.PathValidator = new DropboxPathValidator(this.Configuration);
            // Both accessors are scoped by the raw ImportName rather than myImportName, so cache
            // rows and document rows share one key.
            this.AccessDropboxItem = DbAccessFactory.Create(this.Configuration, typeof(InternalDropboxItem), this.objUser.ImportName);
            this.AccessDocs = DbAccessFactory.Create(this.Configuration, typeof(InternalDocument), this.objUser.ImportName);

            this.ProcessGuid = DropboxHelper.CheckCreateEmailAddress(this.Configuration.DropboxAdminEmail, this.Configuration.DropboxDomain);

            // The writer is built for myImportName and the business flag; no Dropbox call is made
            // until InitializeFolders.
            var dropboxModel = new DropboxServiceInitArgs(this.Configuration, false, this.myImportName, IsBusiness);
            this.processorDocuments = new DropboxServiceFactory(this.Configuration).CreateServiceWriter(dropboxModel);
        }

        /// <summary>
        /// Returns the name used against Dropbox. Only the User type goes through
        /// CheckCreateEmailAddress with the configured domain; other types keep ImportName as it
        /// is.
        /// </summary>
        private string GetImportName()
        {
            if (objUser.ObjectType != UserType.User)
                return objUser.ImportName;

            return DropboxHelper.CheckCreateEmailAddress(objUser.ImportName, Configuration.DropboxDomain);
        }

        /// <summary>
        /// Shuts the file pipeline down in a fixed order. The add queue is closed and polled until
        /// its consumer has emptied it. The code then waits for FinishedAddingFileEvent, which is
        /// set only after leftover batches are committed. Only after that is the retry queue closed
        /// and drained, because the batch consumer can still push failed sessions into it until
        /// then. Last it waits for the retry consumer's signal.
        /// </summary>
        internal void DrainQueues()
        {
            Logger.Debug($"fileBatchRequestAdd Count [{fileBatchRequestAdd.Count}] fileBatchRequestRetry Count [{fileBatchRequestRetry.Count}]");
            fileBatchRequestAdd.CompleteAdding();
            while (!fileBatchRequestAdd.IsCompleted)
            {
                Logger.Debug($"fileBatchRequestAdd waiting to finish [{fileBatchRequestAdd.Count}]");
                // Join on the current thread with a timeout acts as a 100 ms sleep between polls.
                Thread.CurrentThread.Join(100);
            }
            
            if (FinishedAddingFileEvent != null)
            {
                Logger.Debug($"FinishedAdding FileBatch block WAIT");
                // Blocks until ProcessFileRequestsAdd reaches its finally block; an AutoResetEvent
                // releases one wait per Set.
                FinishedAddingFileEvent.WaitOne();
                Logger.Debug($"FinishedAdding FileBatch block RECEIVED ");
            }

            Logger.Debug($"fileBatchRequestRetry Count [{fileBatchRequestRetry.Count}]");
            fileBatchRequestRetry.CompleteAdding();
            while (!fileBatchRequestRetry.IsCompleted)
            {
                Logger.Debug($"fileBatchRequestRetry waiting to finish [{fileBatchRequestRetry.Count}]");
                Thread.CurrentThread.Join(100);
            }

            Logger.Debug($"fileBatchRequestAdd Count [{fileBatchRequestRetry.Count}]");

            if (FinishedAddingPathEvent != null)
            {
                Logger.Debug($"FinishedAddingPathEvent block WAIT");
                // FinishedAddingPathEvent is set by ProcessDropboxSharingChanges after the retry
                // queue is empty and closed.
                FinishedAddingPathEvent.WaitOne();
                Logger.Debug($"FinishedAdding Path block RECEIVED");
            }
        }

        /// <summary>
        /// Upload Document
        /// </summary>
        /// <param name="objDocument">Document</param>
        /// <param name="documentResourcePath">Document Source Path</param>
        /// <param name="uploadedDocuments">The list of uploaded documents</param>
        public ChunkUploadResult UploadDocument(InternalDocument objDocument, DisposableStreamGetter documentResourcePath, List<UploadedDocument> uploadedDocuments)
        {
            // Returns the chunk result when a session was opened. Null means the file was invalid,
            // unchanged or matched, or failed before upload.
            ChunkUploadResult resultChunkUplodad = null;
            
            Logger.Debug($"DropboxId [{objDocument.Id}] Title[{objDocument.Title}]");

            // Invalid files are reported as 500 with the validator's message and never reach
            // Dropbox.
            if (!DropboxPathValidator.IsValidFile(objDocument, this.Configuration, out string messageError))
            {
                ItemResultsHelper.ProcessResults(this.Configuration, this.AccessDocs, this.statsManager, new BatchResult[]
                {
                    new BatchResult(objDocument.Id, 500, messageError, null, objDocument.Hash)
                }, MessageType.Document, this.objUser.ImportName);
                return null;
            }

            // check if has parent folders
            string dropboxFolderId = string.Empty;
            string parentEmailPath = string.Empty;
            string zenroVoPath = string.Empty;

            // The cached item of the first parent folder supplies both the Dropbox id used as path
            // prefix and the source path used for validation.
            InternalDropboxItem parentFolder = DropboxDatabaseHelper.GetDropboxItem(this.AccessDropboxItem, "InternalDocumentId", objDocument.ParentFolders.FirstOrDefault())?.FirstOrDefault();

            // Outside the business path a file may only go into a parent this user owns; this
            // throws to the caller instead of reporting a result.
            if (parentFolder != null && !parentFolder.IsOwner && !IsBusiness)
            {
                throw new Exception($"Frist Migrate Folders with Owner permission");
            }

            if (objDocument.ParentFolders?.Any() == true)
            {
                // Without parent folders both values stay empty, so the target path becomes the
                // separator plus the file name, at the root of the client's path root.
                dropboxFolderId = parentFolder?.DropboxId ?? string.Empty;
                parentEmailPath = parentFolder?.InternalDocumentPath ?? string.Empty;
            }

            lock (lockObject)
            {
                // The whole source path (parent path, separator, file name) is validated, but only
                // its last part is kept, so the cleaned name is placed under the parent's Dropbox
                // id.
                Core.PathHelper.GetPathParts(PathValidator.ValidatePath(parentEmailPath + PathHelper.FOLDER_SEPARATOR + objDocument.FileName, false), out _, out string filename);

                zenroVoPath = dropboxFolderId + PathHelper.FOLDER_SEPARATOR + filename;
            }

            InternalDropboxItem itemDropbox = null;
            // Files are matched by the ZenroVoDocumentId property holding the source
            // OriginalLocation. This works across restarts even if the file was renamed or moved
            // in Dropbox.
            var filterBase = new TemplateFilter.FilterSome(new List<string>() { this.TEMPLATE_ID });
            // The search looks for files whose template field ZenroVoDocumentId equals the source
            // OriginalLocation, the same value written into the property group at upload.
            var fieldName = new PropertiesSearchMode.FieldName($"{ZenroVoMetadataTableManager.TABLE_NAME}.ZenroVoDocumentId");
            var searchQuery = new List<PropertiesSearchQuery>() 
            { 
                new PropertiesSearchQuery(objDocument.OriginalLocation, fieldName) 
            };
            var searchProperties =
                this.processorDocuments.PropertiesSearch(this.dropboxClient, new PropertiesSearchArg(searchQuery, filterBase));

            PropertiesSearchMatch cloudFile = null;

            // Exactly one live match means the file is already in Dropbox. Its metadata, path, id
            // and current file ACLs are loaded into itemDropbox for the hash check and the ACL
            // sync.
            if (searchProperties.Where(pro => !pro.IsDeleted).ToList().Count == 1)
            {
                cloudFile = searchProperties.Where(pro => !pro.IsDeleted).First();
                itemDropbox = DropboxHelper.GetZenroVoMetadata(this.Configuration, this.objUser.ImportName, cloudFile.PropertyGroups, this.TEMPLATE_ID);
                itemDropbox.DropboxPathDisplay = cloudFile.Path;
                itemDropbox.DropboxId = cloudFile.Id;
                itemDropbox.SharedMembersDestination = this.processorDocuments.GetFileAcls(this.dropboxClient, cloudFile.Id);

                Logger.Debug($"CloudFile.ItemDictionary.InternalDocument Id [{objDocument.Id}] Exists [{itemDropbox}]");
            }
            else if (searchProperties.Where(pro => !pro.IsDeleted).ToList().Count > 1)
            {
                var items = searchProperties.Where(pro => !pro.IsDeleted).ToList();

                Logger.Debug($"CloudFile.ItemDictionary.InternalDocument Id [{objDocument.Id}] Duplicated [{string.Join("\n", items.Select(a => a.Path))}]");

                throw new Exception($"Duplicated Files [{items.Count}] in Dropbox from [{objDocument.Id}] nothing to do here to match cache items.");
            }

            // A false result means a match exists and no re-upload is needed. ACLs are brought in
            // line and the document is reported as 201 without sending content.
            if (!HasDocumentHashChanged(objDocument, itemDropbox))
            {
                SetAclList(objDocument.AclList, itemDropbox.SharedMembersDestination, cloudFile.Id, objDocument.Id, parentFolder == null);

                ItemResultsHelper.ProcessResults(
                    this.Configuration,
                    this.AccessDocs,
                    this.statsManager,
                    new BatchResult[]
                    {
                        new BatchResult(objDocument.Id, 201, "Already Exists in Dropbox Target", null, objDocument.Hash)
                    },
                    MessageType.Document,
                    this.objUser.ImportName);
                return null;
            }

            if (documentResourcePath != null)
            {
                using (var streamer = documentResourcePath())
                {
                    // The read length is 0 for exported spreadsheets and FileSize for everything
                    // else; the stream is disposed before the result leaves this block.
                    using (var stream = streamer.Stream(objDocument, 0, objDocument.StreamType == DocumentLocationType.GoogleDriveExportedSpreadsheet ? 0 : objDocument.FileSize))
                    {
                        // Commit is deferred: ProcessDocument queues the returned session for a
                        // batched finish.
                        resultChunkUplodad = ChunkUploadDocument(objDocument, stream, zenroVoPath, false);
                    }
                }
            }
            else
            {
                // Byte-array path used by ReprocessDocuments: the session is finished at once,
                // reported as 200 and added to the caller's list.
                try
                {
                    resultChunkUplodad = null;

                    using (var streamFile = new MemoryStream(objDocument.FileBytes))
                    {
                        resultChunkUplodad = ChunkUploadDocument(objDocument, streamFile, zenroVoPath, true);

                        ProcessConflictUpdateFile(resultChunkUplodad, 200, "File uploaded");
                    }

                    if (uploadedDocuments != null)
                    {
                        uploadedDocuments.Add(new UploadedDocument() { Id = resultChunkUplodad.DocumentId, FileName = objDocument.Title });
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "UploadDocument Error");
                    // If the upload threw before a result was assigned, resultChunkUplodad is
                    // null; ProcessConflictUpdateFile catches and logs its own exceptions, so
                    // nothing leaves this method.
                    ProcessConflictUpdateFile(resultChunkUplodad, 500, "Error File No Upload");
                }
            }
            return resultChunkUplodad;

        }

        private ChunkUploadResult ChunkUploadDocument(InternalDocument objDocument, Stream fileStream, string zenroVoPath, bool finishUpload)
        {
            // The property group carries the template fields for this document, including the
            // source id that UploadDocument searches on later.
            var dictTemplate = DropboxHelper.BuildDocumentProperty(objDocument, TEMPLATE_ID);

            DateTime? lastModified = null;
            // EpochTime is treated as no timestamp, so client_modified is left unset instead of
            // sending the epoch.
            if (objDocument.LastModified != DateTimeUtility.EpochTime)
            {
                lastModified = objDocument.LastModified;
            }

            // Commit info for the upload
            var commitInfo = new CommitInfo(
                zenroVoPath, 
                WriteMode.Overwrite.Instance,
                false, 
                lastModified, 
                true,
                new List<PropertyGroup>() { dictTemplate },
                false);

            // The last argument, 10 × 1024 × 1024 = 10,485,760 bytes, is the chunk size handed to
            // the writer.
            var uploadResult = this.processorDocuments.ChunkUpload(this.dropboxClient, commitInfo, fileStream, objDocument, 10 * 1024 * 1024);
            // The source ACLs travel with the result so that they can be applied once the batch
            // commit returns the file id.
            uploadResult.Acls = objDocument.AclList;

            if (finishUpload)
            {
                // All content was already appended, so the finish call sends an empty stream with
                // the stored cursor and commit.
                this.processorDocuments.UploadSessionFinish(this.dropboxClient, new UploadSessionFinishArg(uploadResult.UploadSessionFinishArg.Cursor, uploadResult.UploadSessionFinishArg.Commit), new MemoryStream());
            }
            return uploadResult;
        }

        /// <summary>
        /// Syncs file-level sharing. Source ACLs get domain replacements and lose role entries, the
        /// destination loses role entries, and GetFinalAcls splits the difference into remove,
        /// change and add lists that AddChangeRemoveAclsV3 applies.
        /// </summary>
        private void SetAclList(List<AclItem> originalAcls, List<AclItem> aclDestination, string dropboxId, string originalId, bool isFolder)
        {
            Logger.Debug($"Begin [{dropboxId}] Item [{originalId}]");

            // With no Dropbox file id there is nothing to share on, so the call is a no-op.
            if (string.IsNullOrEmpty(dropboxId))
            {
                return;
            }
            originalAcls = EntryHelpers.RemoveRoleAcls(DropboxHelper.AclsWithDomainReplacements(originalAcls, this.Configuration, originalId));
            EntryHelpers.RemoveRoleAcls(aclDestination);

            DropboxHelper.GetFinalAcls(this.Configuration, originalAcls, aclDestination, out List<AclItem> aclShouldRemoved, out List<AclItem> aclShouldChanged, out List<AclItem> aclShouldAdded, originalId);

            AddChangeRemoveAclsV3(dropboxId, aclShouldRemoved, aclShouldChanged, aclShouldAdded, originalId);
        }

        /// <summary>
        /// Prepares every folder for creation. For each folder it works out the target path, reuses
        /// or creates its cache entry, and reports existing ones. Only new folders are then created
        /// through BatchUploadFolders. A failure anywhere is logged and rethrown.
        /// </summary>
        public void RegisterDocumentItems(List<InternalDocument> objFolders)
        {
            try
            {
                if (objFolders != null && objFolders.IsNullOrEmpty())
                {
                    Logger.Debug("Nothing to Process");
                    return;
                }

                // Maps new target paths to source OriginalLocation. If two folders resolve to the
                // same target path, Add throws and the whole registration stops.
                Dictionary<string, string> dropPaths = new Dictionary<string, string>();

                // Ordering by Path to ensure
                // that the folders will be created in order in case when processing folders when restarting
                // Or when we started a new migration with a target email that was used.
                // Avoid duplications

                string parentFolderPath = null;
                // Shallow folders come first so each parent's cache entry, with its target path,
                // exists before its children look it up; Created orders siblings.
                foreach (var folder in objFolders.OrderBy(a => PathHelper.GetFolderDepthDocument(a)).ThenBy(a => a.Created))
                {
                    // Restored to the full 255-character limit because the member-suffix branch
                    // may have lowered it for the previous folder.
                    pathTruncator.MaxPathPart = MAX_LENGTH_PATH_PART;

                    // gets the parent information from the database
                    InternalDropboxItem parentFolder = DropboxDatabaseHelper.GetDropboxItem(this.AccessDropboxItem, "InternalDocumentId", folder.ParentFolders.FirstOrDefault())?.FirstOrDefault();

                    // Depth 0 means a top-level folder, which keeps its own validated path with no
                    // parent prefix.
                    if (PathHelper.GetFolderDepthDocument(folder) == 0)
                    {
                        parentFolderPath = null;
                    }
                    else
                    {
                        // The parent's Dropbox path is preferred, with its source path as the
                        // fallback; a child whose parent has neither fails here.
                        parentFolderPath = !string.IsNullOrEmpty(parentFolder?.DropboxPathDisplay) ? parentFolder?.DropboxPathDisplay : parentFolder?.InternalDocumentPath;
                        if (string.IsNullOrEmpty(parentFolderPath))
                        {
                            throw new Exception("Folder Parent must have the dropbox path");
                        }
                    }

                    // gets the folder full path
                    string sourceOriginalFolderPath = DropboxHelper.GetPathFromInternalDocument(folder, removeItemName: false);
                    if (string.IsNullOrEmpty(sourceOriginalFolderPath))
                    {
                        throw new Exception("Folder must have a path set");
                    }

                    // sets the target path
                    string zenroVoPath = this.TruncateGetPath(sourceOriginalFolderPath);
                    if (!string.IsNullOrEmpty(parentFolderPath))
                    {
                        // in case when the parent folder path exists then creates a path
                        // prepending the parent folder path to the shortened folder name
                        Core.PathHelper.GetPathParts(zenroVoPath, out _, out string filename);
                        parentFolderPath = parentFolderPath + PathHelper.FOLDER_SEPARATOR + filename;
                        zenroVoPath = parentFolderPath;
                    }
                    // test if the folder exists already
                    var itemDropbox = DropboxDatabaseHelper.GetInternalDropboxItemById(this.AccessDropboxItem, zenroVoPath, this.Configuration, objUser.ImportName);
                    bool? isOwner = itemDropbox?.IsOwner;

                    // When FolderNames is present, ownership comes from the cached parent. If
                    // there is no cached parent, the existing item's flag is used. With neither,
                    // isOwner stays null. Folders without names are treated as owned.
                    if (!folder.FolderNames.IsNullOrEmpty() && !string.IsNullOrEmpty(folder.FolderNames[0]))
                    {
                        // gets the isOwner from the parent folder
                        InternalDropboxItem dropboxItem = DropboxDatabaseHelper.GetDropboxItem(this.AccessDropboxItem, "InternalDocumentId", folder.ParentFolders.FirstOrDefault())?.FirstOrDefault();

                        isOwner = dropboxItem?.IsOwner ?? isOwner;
                    }
                    else
                    {
                        isOwner = true;
                    }

                    // if not in business but it is a team folder
                    // setup to move the member folder to the new
                    // internal document location
                    if (itemDropbox != null && !IsBusiness && !itemDropbox.IsOwner)
                    {
                        var suffixName = $" [{this.myImportName}]";
                        var fullPathEmailFolder = zenroVoPath + suffixName;

                        Logger.Debug(zenroVoPath + " New Full Path with Membername " + fullPathEmailFolder);

                        itemDropbox = DropboxDatabaseHelper.GetInternalDropboxItemById(this.AccessDropboxItem, fullPathEmailFolder, this.Configuration, objUser.ImportName);

                        Logger.Debug($"fullPathEmailFolder Exists [{itemDropbox != null}] with Added Name [{fullPathEmailFolder}]");

                        if (itemDropbox == null)
                        {
                            // new folder to be created as we have not exists before and we are not a business user
                            zenroVoPath = fullPathEmailFolder;
                        }
                        else
                        {
                            // folder exists we just need to setup some stuff
                            zenroVoPath = itemDropbox.DropboxPathDisplay;
                        }

                        // The part limit shrinks by the suffix length, e.g. " [user1]" is 8
                        // characters, giving 247, so the path is truncated again.
                        pathTruncator.MaxPathPart = MAX_LENGTH_PATH_PART - suffixName.Length;
                        zenroVoPath = this.TruncateGetPath(zenroVoPath);
                        parentFolderPath = zenroVoPath;
                    }

                    // New folders are cached with owner false when ownership is unknown and are
                    // queued for batch creation; their Dropbox id is filled later by
                    // ProcessFolderConflicts.
                    if (itemDropbox == null)
                    {
                        // it is a new folder
                        itemDropbox = NewInternalDropboxItem(folder, zenroVoPath);
                        itemDropbox.InternalDocumentPath = sourceOriginalFolderPath;
                        itemDropbox.DropboxPathDisplay = zenroVoPath;
                        itemDropbox.IsOwner = isOwner.HasValue ? isOwner.Value : false;
                        
                        dropPaths.Add(zenroVoPath, folder.OriginalLocation);
                        DropboxDatabaseHelper.AddUpdateItemCache(itemDropbox);
                    }
                    else
                    {
                        // folder already exists
                        itemDropbox.InternalDocumentOriginalLocation = folder.OriginalLocation;
                        itemDropbox.IsOwner = isOwner.HasValue ? isOwner.Value : false;
                        itemDropbox.InternalDocumentId = folder.Id;
                        itemDropbox.InternalDocumentParentFolderId = folder.ParentFolders.FirstOrDefault();
                        itemDropbox.InternalDocumentAcls = folder.AclList;
                        itemDropbox.InternalDocumentOriginalUriLocation = folder.OriginalUriLocation;
                        itemDropbox.InternalDocumentPath = sourceOriginalFolderPath;
                        DropboxDatabaseHelper.AddUpdateItemCache(itemDropbox);

                        // Only the business path applies sharing to folders, and only after the
                        // cache holds the refreshed ACLs.
                        if (this.IsBusiness)
                        {
                            // we are supporting sharing.
                            // adds the returned acl list to the folder to be shared.
                            this.SetDropboxAclList(itemDropbox);
                        }

                        ItemResultsHelper.ProcessResults(
                            this.Configuration,
                            this.AccessDocs,
                            this.statsManager,
                            new BatchResult[]
                            {
                                new BatchResult(folder.Id, 201, "Folder already exists in Dropbox Target", null, null)
                            },
                            MessageType.Document,
                            this.objUser.ImportName);
                    }
                }

                // Only folders collected in dropPaths are sent, so existing folders cost no
                // Dropbox call beyond sharing.
                BatchUploadFolders(objFolders, dropPaths);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "ItemDictionary " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Validates and then truncates a path using the truncator's current MaxPathPart. Either
        /// step returning empty throws, and any change is logged with before and after values.
        /// </summary>
        private string TruncateGetPath(string path)
        {
            string newPath = PathValidator.ValidatePath(path, true);
            if (string.IsNullOrEmpty(newPath)) 
            {
                throw new Exception($"Failed to validate file path.");
            }

            if (!newPath.Equals(path))
            {
                Logger.Debug($"VALIDATE: Original [{path}] New [{newPath}]");
            }

            string truncatedPath = this.pathTruncator.Truncate(newPath, true, null);

            if (string.IsNullOrEmpty(truncatedPath))
            {
                throw new Exception($"Failed to get truncated path.");
            }

            if (!truncatedPath.Equals(newPath))
            {
                Logger.Debug($"TRUNCATED: Original [{newPath}] New [{truncatedPath}]");
            }


            return truncatedPath;
        }

        /// <summary>
        /// Builds a cache entry whose Id is the SHA1 of the given string. RegisterDocumentItems
        /// passes the target path here, so one path always maps to one key.
        /// </summary>
        private InternalDropboxItem NewInternalDropboxItem(InternalDocument objDocument, string dropboxId)
        {
            var item = new InternalDropboxItem(this.Configuration, objUser.ImportName);
            item.Id = StringUtil.SHA1(dropboxId);
            item.InternalDocumentId = objDocument.Id;
            item.InternalDocumentOriginalLocation = objDocument.OriginalLocation;
            item.InternalDocumentParentFolderId = objDocument.ParentFolders.FirstOrDefault();
            item.InternalDocumentAcls = objDocument.AclList;
            item.InternalDocumentOriginalUriLocation = objDocument.OriginalUriLocation;

            return item;
        }

        /// <summary>
        /// Runs once per instance; systemConfigured is set only after every step succeeds, so a
        /// failed call can be repeated.
        /// </summary>
        public void InitializeFolders()
        {
            if (this.systemConfigured)
                return;

            // Users and groups must be loaded first: the admin check below and the member lookup
            // in GetDropboxEnterpriseMember read dictDropboxUsers.
            this.CheckDropboxGroupAndUsers(this.ProcessGuid);

            // The admin identity must exist, be an admin and have a team member id, or setup
            // stops.
            if (!this.dictDropboxUsers.ContainsKey(this.ProcessGuid))
            {
                throw new Exception("Target email not found " + this.ProcessGuid);
            }

            DropboxBasicUser memberInformation = this.dictDropboxUsers[this.ProcessGuid];
            if (!memberInformation.IsAdmin)
            {
                throw new Exception(this.ProcessGuid + " Must be a Admin");
            }
            if (string.IsNullOrEmpty(memberInformation?.TeamMemberId))
            {
                throw new Exception("User has no ID");
            }

            string TEMPLATE_TEAMKEY = null;
            // if business we can push the member folder content to
            // the member folder path but if its a team we can only send it
            // to the admin folder
            if (!IsBusiness)
            {
                // On the member path the import name is passed as the team key to SaveFolders and
                // the client acts as the member in their own folder.
                TEMPLATE_TEAMKEY = this.myImportName;
                this.GetDropboxEnterpriseMember();
            }
            else
            {
                // On the business path the client acts as the admin, and GetDropboxEnterpriseAdmin
                // then chooses the team namespace as path root.
                this.dropboxClient = new DropboxClientArgs(memberInformation?.TeamMemberId);
                this.GetDropboxEnterpriseAdmin();
            }

            if (this.dropboxClient == null)
            {
                throw new Exception("Attempt to read Dropbox with a empty account");
            }

            // May be null when templates exist but none is named after the metadata table, or when
            // listing templates fails.
            this.TEMPLATE_ID = this.GetSetTemplateId();

            var filterBase = new TemplateFilterBase.FilterSome(new List<string>() { this.TEMPLATE_ID });
            // Lists the root, not recursively, including mounted folders and non-downloadable
            // files, and asks only for property groups of the resolved template.
            var listArg = new ListFolderArg(string.Empty, false, false, false, false, true, null, null, filterBase, true);

            this.statsManager.UpdateStatus("Getting Google Account Files for backup.", MigrationState.Processing);

            // Hands the listing request, the item cache accessor and the team settings to the
            // writer.
            this.processorDocuments.SaveFolders(
                this.AccessDropboxItem,
                this.dropboxClient,
                listArg,
                this.TEMPLATE_ID,
                this.objUser.ImportName, 
                IsBusiness, 
                null, 
                TEMPLATE_TEAMKEY, 
                UseAdmin);

            this.systemConfigured = true;

        }

        /// <summary>
        /// Runs one of two modes. With processFolders it registers folders and waits for the folder
        /// consumer to finish. Otherwise it loads and uploads each listed document on its own
        /// thread, at most DocumentsThreadCount at a time. Errors go to exceptionCallback when one
        /// is given, and are rethrown otherwise.
        /// </summary>
        public void MigrateDocuments(List<string> documentIds, ThreadExceptionCallback exceptionCallback, DisposableStreamGetter streamGetter, bool processFolders)
        {
            try
            {
                Exception failure = null;
                Task folderTask = null;

                // A completed folder queue means an earlier folder run finished, so the flag is
                // cleared to start a new consumer for this call.
                if (processFolders && this.folderBatchRequestAdd.IsCompleted)
                {
                    this.isFolderThreadStarted = false;
                }

                // The two file consumers start only on the first file call that has documents; the
                // events DrainQueues waits on are created with them.
                if (!processFolders && !this.hasThreads && documentIds.Any())
                {
                    this.FinishedAddingPathEvent = new AutoResetEvent(false);
                    this.FinishedAddingFileEvent = new AutoResetEvent(false);
                    Task.Factory.StartNew(this.ProcessFileRequestsAdd, TaskCreationOptions.LongRunning);
                    Task.Factory.StartNew(this.ProcessDropboxSharingChanges, TaskCreationOptions.LongRunning);
                    this.hasThreads = true;
                }
                else if (processFolders && !this.isFolderThreadStarted)
                {
                    folderTask = Task.Factory.StartNew(this.ProcessThreadFolderbatch, TaskCreationOptions.LongRunning);
                    this.isFolderThreadStarted = true;
                }

                Logger.Debug($"MigrateDocuments Count [{documentIds.Count}]");

                if (processFolders)
                {
                    try
                    {
                        // Registration creates folders in batches and may push entries onto
                        // folderBatchRequestAdd for the consumer.
                        this.ProcessFolderDocuments(documentIds);
                        // Closing the queue lets the consumer's loop end once it has taken the
                        // remaining entries.
                        this.folderBatchRequestAdd.CompleteAdding();
                        while (!this.folderBatchRequestAdd.IsCompleted)
                        {
                            Logger.Debug($"folderBatchRequestAdd waiting to finish [{this.folderBatchRequestAdd.Count}]");
                            Thread.CurrentThread.Join(100);
                        }
                        // Waits for the consumer's finally block. folderTask.Wait then surfaces
                        // any exception from the consumer as failure.
                        this.trackCompletedEvent.WaitOne();
                        if (folderTask != null)
                        {
                            folderTask.Wait();
                        }
                    }
                    catch (Exception ex)
                    {
                        failure = ex;
                    }
                }
                else
                {
                    // Shared with the lambdas below through the closure and changed only with
                    // Interlocked, so each worker's finish lowers the count the loop is waiting
                    // on.
                    int activeWorkers = 0;

                    foreach (string documentId in documentIds)
                    {
                        // Cancellation is checked before each document is scheduled; threads
                        // already running finish on their own.
                        if (Core.Controller.Stop)
                            throw new Exception("Process Cancelled");

                        // The first recorded failure stops new documents from being scheduled; the
                        // loop still waits below for running threads.
                        if (failure != null)
                            break;

                        MemoryUtils.CheckMemoryAvailableToPerformOperation(this.Configuration, Logger, documentId);
                        Logger.Debug($"Active Threads [{activeWorkers}] Max Threads [{this.Configuration.DocumentsThreadCount}]");

                        // Throttle: with DocumentsThreadCount 4, the fifth document waits here
                        // until one of the four threads decrements the counter.
                        while (activeWorkers >= this.Configuration.DocumentsThreadCount)
                        {
                            Thread.CurrentThread.Join(100);
                        }

                        Interlocked.Increment(ref activeWorkers);
                        Logger.Debug($"Started Thread Active Threads [{activeWorkers}]");

                        new Thread(() =>
                        {
                            try
                            {
                                var document = new InternalDocument(this.Configuration, this.objUser.ImportName);
                                document.Load(documentId);
                                // Only the listed source kinds can be streamed; any other
                                // StreamType is recorded as a failure for the run.
                                switch (document.StreamType)
                                {
                                    case DocumentLocationType.FileSystem:
                                    case DocumentLocationType.GoogleDriveExportedSpreadsheet:
                                    case DocumentLocationType.GoogleDrive:
                                    case DocumentLocationType.SharePoint:
                                    case DocumentLocationType.Box:
                                        if (streamGetter == null)
                                        {
                                            throw new Exception("Document stream getter is not set");
                                        }
                                        // Upload errors are reported per document inside
                                        // ProcessDocument; only load, stream-type or
                                        // missing-getter errors reach failure.
                                        this.ProcessDocument(document, streamGetter);
                                        break;
                                    default:
                                        throw new ArgumentOutOfRangeException("StreamType");
                                }
                            }
                            catch (Exception ex)
                            {
                                failure = ex;
                            }
                            finally
                            {
                                MemoryUtils.FlushMemory(true, Logger);
                                // The decrement sits in finally so a failing document still frees
                                // its slot and the wait loops can finish.
                                Interlocked.Decrement(ref activeWorkers);
                                Logger.Debug($"Finished Thread Active Threads [{activeWorkers}]");
                            }
                        }).Start();
                    }

                    Logger.Debug($"Waiting Threads to finish [{activeWorkers}]");
                    // Waits only for the upload threads; the batched commits they queued are
                    // completed later by DrainQueues.
                    while (activeWorkers > 0)
                    {
                        Thread.CurrentThread.Join(100);
                    }
                }

                if (failure != null)
                {
                    throw failure;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("MigrateDocuments Error " + ex.Message);
                if (exceptionCallback != null)
                {
                    // The callback receives a wrapping exception with the original as inner;
                    // without a callback the original is rethrown.
                    exceptionCallback(new Exception(string.Format("Dropbox migration failed {0}", ex.Message), ex));
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Resolves the property template. With no templates at all it creates one; otherwise it
        /// returns the first whose name equals the metadata table name, ignoring case. It returns
        /// null when creating fails, no name matches, or listing returns nothing.
        /// </summary>
        private string GetSetTemplateId()
        {
            ListTemplateResult templates = this.processorDocuments.ListTemplates();
            string TEMPLATE = null;
            if (templates != null && templates.TemplateIds != null)
            {
                if (!templates.TemplateIds.Any())
                {
                    var addTemplateResult = this.processorDocuments.AddTemplate(DropboxHelper.BuildZenroVoDropboxTemplate());
                    if (addTemplateResult != null)
                    {
                        Logger.Debug("Template Id [" + addTemplateResult.TemplateId);

                        TEMPLATE = addTemplateResult.TemplateId;
                    }
                    else
                    {
                        Logger.Warn("Template not found and we could not create one");
                    }
                }
                else
                {
                    foreach (var templateId in templates.TemplateIds)
                    {
                        GetTemplateResult template = this.processorDocuments.GetTemplate(templateId);
                        if (template != null)
                        {
                            if (ZenroVoMetadataTableManager.TABLE_NAME.Equals(template.Name, StringComparison.OrdinalIgnoreCase))
                            {
                                TEMPLATE = templateId;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                Logger.Warn("ListTemplates could not find templates");
            }

            return TEMPLATE;
        }

        private bool HasDocumentHashChanged(InternalDocument objDocument, InternalDropboxItem internalDocument)
        {
            // No Dropbox match means the document has to be uploaded, so this returns true.
            if (internalDocument == null)
            {
                Logger.Debug("Dropbox has no record of Document checking if Costumer Item has changed");
                return true;
            }
            // Is Delta Migration and its not a folder
            // check if the file has been modified locally
            // by comparing the stored hash in the host with the stored hash in the cache
            if (this.Configuration.DocumentsEnableDeltaDriveMigration 
                && !objDocument.IsFolder)
            {
                // Reads as ForceRemigration OR (hashes differ AND stored hash non-empty). A forced
                // or changed file is hard-deleted at its Dropbox path and uploaded again. A stored
                // empty hash counts as unchanged.
                if (objDocument.ForceRemigration
                    || !objDocument.Hash.Equals(internalDocument?.ZenroVoHash)
                    && !string.IsNullOrEmpty(internalDocument?.ZenroVoHash))
                {
                    Logger.Debug($"DropboxId [{objDocument.Id}] hashForced[{objDocument.ForceRemigration}] hashFile [{objDocument.Hash}]  hashDropbox [{internalDocument?.ZenroVoHash}] Remove File");

                    objDocument.ForceRemigration = true;

                    // Remove File from Drive and trigger new migration
                    Logger.Debug($"Document [{objDocument.OriginalLocation}] changed file remove to start new migration Id [{objDocument.Id}]");
                    this.processorDocuments.HardDeleteFile(this.dropboxClient, new DeleteArg(internalDocument.DropboxPathDisplay));

                    // force re-upload new version of the file
                    return true;
                }
            }
            // Also reached when delta migration is off or the item is a folder: any existing match
            // is then treated as unchanged.
            return false;
        }

        /// <summary>
        /// Mirrors a folder's source ACLs as shared-folder members. Nothing happens unless some
        /// sharing type is configured. The folder is shared only when members must be added and it
        /// has no shared folder id yet. After changes, the folder ACLs read back from Dropbox are
        /// stored as the new destination list and cached.
        /// </summary>
        private void SetDropboxAclList(InternalDropboxItem objDropboxItemSource)
        {
            if (HasSharingOptions())
            {
                var originalItemsAcls = DropboxHelper.AclsWithDomainReplacements(objDropboxItemSource.InternalDocumentAcls, this.Configuration, objDropboxItemSource.InternalDocumentId);

                DropboxHelper.GetFinalAcls(this.Configuration, 
                    originalItemsAcls, 
                    objDropboxItemSource.SharedMembersDestination, 
                    out List<AclItem> aclShouldBeRemoved, 
                    out List<AclItem> aclShouldBeChanged, 
                    out List<AclItem> aclsShouldBeAdded, 
                    objDropboxItemSource.InternalDocumentId);

                if (aclsShouldBeAdded.Any() && string.IsNullOrEmpty(objDropboxItemSource.DropboxSharedFolderId) )
                {
                    objDropboxItemSource.DropboxSharedFolderId = this.ShareFolder(objDropboxItemSource.DropboxPathDisplay);
                }
                // If sharing did not produce an id, no member changes are made and the cache is
                // left untouched.
                if (!string.IsNullOrEmpty(objDropboxItemSource.DropboxSharedFolderId))
                {
                    objDropboxItemSource.SharedMembersDestination = AddChangeRemoveAclsV4(
                        objDropboxItemSource.DropboxSharedFolderId,
                        aclShouldBeRemoved,
                        aclShouldBeChanged,
                        aclsShouldBeAdded,
                        objDropboxItemSource.InternalDocumentId,
                        true);

                    DropboxDatabaseHelper.AddUpdateItemCache(objDropboxItemSource);
                }
            }
            
        }

        /// <summary>
        /// Converts ACLs to folder members. Entries without a Dropbox access level are skipped,
        /// users need a valid email, and groups must be known and not system managed. Groups are
        /// added with no access level, and any other scope is dropped.
        /// </summary>
        private List<AddMember> GenerateDropboxMemberAdder(List<AclItem> aclItems)
        {
            var members = new List<AddMember>();
            
            // get the source acl list and the ones that should be set.
            foreach (AclItem acl in aclItems)
            {
                // get permission match at dropbox
                AccessLevel level = DropboxHelper.GetAccessLevel(acl.Role);
                if (level == null)
                    continue;

                if ("User".Equals(acl.Scope) && !StringUtil.IsValidEmail(acl.User))
                {
                    Logger.Debug(acl.User + " is not a valid email skipping adding permissions");
                    continue;
                }

                if ("User".Equals(acl.Scope) && StringUtil.IsValidEmail(acl.User))
                {
                    members.Add(new AddMember(new MemberSelector.Email(acl.User), level));

                }else if ("Group".Equals(acl.Scope) && this.dictDropboxGroups.ContainsKey(acl.User))
                {
                    var dropboxGroup = this.dictDropboxGroups[acl.User];
                    
                    if (dropboxGroup.IsSystemManaged)
                    {
                        Logger.Debug($"Cant add the group [{acl.User}] is a System Managed group skipping");
                        continue;
                    }

                    members.Add(new AddMember(new MemberSelector.DropboxId(dropboxGroup.Id), null));
                }
            }
            return members;
        }

        /// <summary>
        /// One selector per ACL that GenerateDropboxMemberSelector can resolve; entries it cannot
        /// resolve are logged and left out, so the result may be shorter than the input.
        /// </summary>
        private List<MemberSelector> GenerateDropboxMemberSelectors(List<AclItem> aclItems)
        {
            var members = new List<MemberSelector>();

            // get the source acl list and the ones that should be set.
            foreach (AclItem acl in aclItems)
            {
                MemberSelector memberSelector = GenerateDropboxMemberSelector(acl);
                if (memberSelector == null)
                {
                    Logger.Debug($"Cant add member selector [{acl}]");
                    continue;
                }
                members.Add(memberSelector);
            }

            return members;
        }

        /// <summary>
        /// Gets Dropbox Member Selectors acl
        /// </summary>
        private Dictionary<MemberSelector, AccessLevel> GenerateDropboxAccessLevelSelectors(List<AclItem> aclItems)
        {
            var members = new Dictionary<MemberSelector, AccessLevel>();

            // get the source acl list and the ones that should be set.
            foreach (AclItem acl in aclItems)
            {
                MemberSelector member = this.GenerateDropboxMemberSelector(acl);
                if (member == null)
                {
                    Logger.Debug($"Cant add member selector [{acl}]");
                    continue;
                }
                members.Add(member, DropboxHelper.GetAccessLevel(acl.Role));
            }
            return members;
        }

        /// <summary>
        /// Sends new folders in chunks of DropboxFolderBatchSize, e.g. 250 folders with size 100
        /// give batches of 100, 100 and 50. Each batch's results are matched back to its entries by
        /// position.
        /// </summary>
        private void BatchUploadFolders(List<InternalDocument> folders, Dictionary<string, string> dropFolders)
        {
            if (dropFolders.Count() > 0)
            {
                int batchNumber = 0;
                foreach (var batch in dropFolders.Batch(this.Configuration.DropboxFolderBatchSize))
                {
                    batchNumber++;
                    int batchCount = batch.Count();

                    Logger.Debug($"Folder Batch [{batchNumber}] Count [{batchCount}]");

                    ProcessFolderConflicts(batch, CreateFolderBatch(batch), folders);
                }

                Logger.Debug("Folder Batches Done");
                this.statsManager.UpdateStatus("Processing Folders Done", MigrationState.Processing);
            }
        }

        /// <summary>
        /// Users resolve by email only when the email is valid; groups resolve by their Dropbox id
        /// when known and not system managed. Any other case yields null.
        /// </summary>
        private MemberSelector GenerateDropboxMemberSelector(AclItem acl)
        {
            // Member Selector for Users
            if ("User".Equals(acl.Scope) && !StringUtil.IsValidEmail(acl.User))
            {
                Logger.Debug(acl.User + " is not a valid email skipping adding permissions");
                return null;
            }
            if ("User".Equals(acl.Scope) && StringUtil.IsValidEmail(acl.User))
            {
                return new MemberSelector.Email(acl.User);
            }
            // Member Selector for Groups
            else if ("Group".Equals(acl.Scope) && this.dictDropboxGroups.ContainsKey(acl.User))
            {
                var dropboxGroup = this.dictDropboxGroups[acl.User];
                if (dropboxGroup.IsSystemManaged)
                {
                    Logger.Debug($"Cant add the group [{acl.User}] is a System Managed group skipping");
                    return null;
                }

                return new MemberSelector.DropboxId(dropboxGroup.Id);
            }

            return null;
        }

        /// <exception cref="AggregateException"></exception>
        private void ProcessAggregateException(AggregateException error)
        {
            if (error.Flatten().InnerException is ApiException<GetMetadataError> eg)
            {
                if (eg.ErrorResponse.IsPath && !eg.ErrorResponse.AsPath.Value.IsNotFound)
                {
                    throw eg;
                }
                return;
            }

            foreach (var ex in error.Flatten().InnerExceptions)
            {
                Logger.Error(ex, "ProcessAggregateException");
            }
            throw error;
        }

        /// <summary>
        /// Chooses the admin client's path root. In a team shared Dropbox it roots the client in a
        /// folder named after the import name, creating it when allowed. Otherwise it roots the
        /// client in the team folder named after the import name.
        /// </summary>
        private void GetDropboxEnterpriseAdmin()
        {
            // gets all team folders this enterprise has
            List<TeamFolderMetadata> teamFolders = this.processorDocuments.TeamFolderListList(new TeamFolderListArg((uint) this.Configuration.DropboxMaximumResultsPerRequest));

            if (teamFolders == null)
            {
                throw new Exception("Not Team Folders Available in your Dropbox Account");
            }

            // Any team folder flagged as a team shared Dropbox switches to the per-user shared
            // folder layout below.
            this.teamNamespace = teamFolders?.Any( a => a.IsTeamSharedDropbox);

            var teamId = (string) null;

            if (this.teamNamespace.HasValue && this.teamNamespace.Value)
            {
                teamId = teamFolders.FirstOrDefault(a => a.IsTeamSharedDropbox)?.TeamFolderId;
                
                // Paths are first resolved from the team root, so "/name" below is the user's
                // folder at the top of the team space.
                this.dropboxClient.PathRoot = new PathRoot.Root(teamId);

                Metadata metadataFile = null;

                try
                {
                    // try to get the folder information
                    metadataFile = this.processorDocuments.GetFileMetadata(
                        this.dropboxClient
                        , new GetMetadataArg($"/{this.myImportName}", includeMediaInfo: false, includeDeleted: true));

                }
                catch (AggregateException ex)
                {
                    // A not-found error returns here with metadataFile still null, which leads to
                    // creating the folder.
                    ProcessAggregateException(ex);
                }

                if (metadataFile == null)
                {
                    // Teams runs may not create the folder; it has to exist already.
                    if (this.UseAdmin)
                    {
                        throw new Exception("User Does not allow to create new folders in Dropbox");
                    }

                    Logger.Debug("Folder not found creating one in root " + this.myImportName);

                    // create the folder
                    metadataFile = this.processorDocuments.CreateFolder(
                        this.dropboxClient
                        , new CreateFolderArg($"/{this.myImportName}", false))?.Metadata;

                    // Metadata is read again by the new folder's id so that SharedFolderId, needed
                    // for the namespace root, is present.
                    metadataFile = this.processorDocuments.GetFileMetadata(
                        this.dropboxClient
                        , new GetMetadataArg(metadataFile.AsFolder.Id, includeMediaInfo: false, includeDeleted: true));
                }

                // The folder must be a shared folder and not deleted, since its shared folder id
                // becomes the namespace root.
                if (string.IsNullOrEmpty(metadataFile?.AsFolder?.SharedFolderId) || metadataFile.IsDeleted)
                {
                    throw new Exception("Failed to get/create folder " + (metadataFile?.IsDeleted == true ? "Its Deleted" : "Could not be created!"));
                }

                // From here on every path is relative to the user's shared folder.
                this.dropboxClient.PathRoot = new PathRoot.NamespaceId(metadataFile.AsFolder.SharedFolderId);
            }
            else
            {
                // The team folder whose name equals the import name, ignoring case, becomes the
                // root.
                var dropboxTeam = teamFolders.FirstOrDefault(this.DropboxHasTeam);

                if (dropboxTeam == null)
                {
                    throw new Exception("Failed to get admin member folder");
                }

                teamId = dropboxTeam.TeamFolderId;

                this.dropboxClient.PathRoot = new PathRoot.NamespaceId(teamId);
            }

            Logger.Debug($"Member Information [{this.dropboxClient}]");

            if (string.IsNullOrEmpty(teamId))
            {
                throw new Exception("Failed to get admin member folder");
            }
        }

        /// <summary>
        /// Makes the client act as the member under myImportName, rooted in their member folder
        /// namespace. It throws when the member is missing or has no team member id.
        /// </summary>
        private void GetDropboxEnterpriseMember()
        {
            if (!this.dictDropboxUsers.ContainsKey(this.myImportName))
            {
                throw new Exception("Target email not found " + this.myImportName);
            }


            var memberInformation = this.dictDropboxUsers[this.myImportName];
            if (string.IsNullOrEmpty(memberInformation?.TeamMemberId))
            {
                throw new Exception("User has no ID");
            }

            this.dropboxClient = new DropboxClientArgs(memberInformation?.TeamMemberId);
            this.dropboxClient.PathRoot = new PathRoot.NamespaceId(memberInformation.MemberFolderId);

            Logger.Debug($"Client [{this.dropboxClient}] DropboxUser [{memberInformation}]");
        }

        /// <summary>
        /// Loads the cached users and groups. Meanwhile it shows a temporary status on the given
        /// email's statistics and restores the previous status in finally, even when loading fails.
        /// </summary>
        private void CheckDropboxGroupAndUsers(string email)
        {
            UserStatistics userStatistics = StatisticsManager.GetUserStatistics(this.Configuration, email);
            string previousStatus = null;
            if (userStatistics != null)
            {
                previousStatus = userStatistics.Status;
                userStatistics.UpdateStatus($"Getting Dropbox Users and Groups", MigrationState.Processing);
            }

            try
            {
                this.processorDocuments.GetCachedUsersGroups(out this.dictDropboxUsers, out this.dictDropboxGroups);
            }
            finally
            {
                if (userStatistics != null)
                {
                    userStatistics.UpdateStatus(previousStatus, MigrationState.Processing);
                }
            }
        }

        /// <summary>
        /// True when any source sharing type is configured or the run is an Exchange web service
        /// export; folder sharing is skipped otherwise.
        /// </summary>
        private bool HasSharingOptions()
        {
            return this.Configuration.BoxDocumentSharingType != DocumentEmailSharingType.None
                || this.Configuration.DocumentFileSystemSharingType != DocumentEmailSharingType.None
                || this.Configuration.SharePointDocumentSharingType != DocumentEmailSharingType.None
                || this.Configuration.IsExchangeWsExport();
        }

        /// <summary>
        /// Consumer of the retry queue. Each session is finished on its own with an empty stream,
        /// because its content was already appended, and reported as 200 or 500. The loop ends when
        /// the queue is closed and empty, and the finally block signals DrainQueues.
        /// </summary>
        private void ProcessDropboxSharingChanges()
        {
            Logger.Debug("Start Processing shared Files in the database");
            try
            {
                foreach (ChunkUploadResult result in this.fileBatchRequestRetry.GetConsumingEnumerable())
                {
                    var dropboxMessage = "File uploaded";
                    try
                    {
                        Logger.Debug($"Retrying Commit Finish to update the statistics {result.DocumentId}");

                        this.processorDocuments.UploadSessionFinish(this.dropboxClient, new UploadSessionFinishArg(result.UploadSessionFinishArg.Cursor, result.UploadSessionFinishArg.Commit), new MemoryStream());
                        this.ProcessConflictUpdateFile(result, 200, dropboxMessage);
                    }
                    catch (Exception ex)
                    {
                        dropboxMessage = $"Error File No Upload";
                        Logger.Error(ex, $"Retry UploadSessionFinish Error [{result.ToString()}] Error [{ex.Message}] Retry");
                        this.ProcessConflictUpdateFile(result, 500, $"{dropboxMessage}: {ex.GetBaseException()}");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error " + ex.Message);
                throw;
            }
            finally
            {
                FinishedAddingPathEvent?.Set();
            }
            Logger.Debug("Finished Processing");
        }

        /// <summary>
        /// Consumer of the folder queue that creates folders one at a time. A conflict is reported
        /// as 201. Any other error is reported as 500 and rethrown, which ends the consumer. The
        /// finally block closes the queue, signals trackCompletedEvent and discards whatever was
        /// still queued.
        /// </summary>
        private void ProcessThreadFolderbatch()
        {
            Logger.Debug($"Start ProcessThreadFolderbatch");

            bool failed = false;
            try
            {
                foreach (var itemSource in this.folderBatchRequestAdd.GetConsumingEnumerable())
                {
                    var dropboxMessage = "Processing Error";

                    // Results here are keyed by the source location, the separator and the import
                    // name.
                    string fileGuid = itemSource.Value + FileHelper.FOLDER_SEPARATOR + this.objUser.ImportName;

                    try
                    {
                        Logger.Debug($"Processing folder [{fileGuid}] Thread Retry ");

                        var folder = this.processorDocuments.CreateFolder(this.dropboxClient, new CreateFolderArg(itemSource.Key, false));

                        if (folder == null || folder.Metadata == null)
                        {
                            throw new Exception($"Folder Retry Null result");
                        }
                        // The key is the target path, which is how the single-folder overload
                        // finds the cache entry to update.
                        this.ProcessFolderConflicts(folder.Metadata, itemSource.Key);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "FolderError in the process " + dropboxMessage);

                        if (!DropboxHelper.IsFolderConflict(ex))
                        {
                            dropboxMessage = $"Result Error [{ex.GetBaseException()}]";

                            ProcessResultsCatchError($"{itemSource.Value}{FileHelper.FOLDER_SEPARATOR}{this.objUser.ImportName}", 500, dropboxMessage, null, 0);
                            // The rethrow ends the loop; it reaches MigrateDocuments through
                            // folderTask.Wait when the task was started in that call.
                            throw;
                        }

                        dropboxMessage = "Already Exists in Dropbox Target";
                        ProcessResultsCatchError($"{itemSource.Value}{FileHelper.FOLDER_SEPARATOR}{this.objUser.ImportName}", 201, dropboxMessage, null, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                failed = true;
                var message = string.Concat("Exception ", ex.Message);
                Logger.Error(ex, message);
                throw;
            }
            finally
            {
                this.folderBatchRequestAdd.CompleteAdding();
                this.trackCompletedEvent.Set();
                // Entries left after a failure are dropped without any result being recorded.
                while (this.folderBatchRequestAdd.TryTake(out KeyValuePair<string, string> item))
                {
                    Logger.Debug($"Discarded FolderId [{item.Value}] IsCompleted[{this.folderBatchRequestAdd.Count}] Failed[{failed}] - Stopped Thread Due to failure in Batch will attempt one by one.");
                }
            }
            Logger.Debug($"End ProcessThreadFolderbatch");
        }

        /// <summary>
        /// Processes File Added Requests
        /// on looping in the list fileBatchRequestAdd if an expection occurs, its correctly
        /// handled in the try/catch and messages are logged
        /// </summary>
        private void ProcessFileRequestsAdd()
        {
            Logger.Debug("Start Processing ChunkResults");

            try
            {
                var listResults = new List<ChunkUploadResult>();
                long sum = 0;

                foreach (ChunkUploadResult result in this.fileBatchRequestAdd.GetConsumingEnumerable())
                {
                    try
                    {
                        Logger.Debug($"Processing uploadResult [{result.DocumentId}] IsAdding[{this.fileBatchRequestAdd.IsAddingCompleted}]");

                        // The size sum and the list are reset only after a flush, so a group can
                        // go over the byte limit by the size of its last file.
                        listResults.Add(result);
                        sum += result.FileSize;

                        if (sum >= FileSize.BYTES_1GB || listResults.Count >= Configuration.DropboxFileBatchSize)
                        {
                            var uploadBatchIdentifier = Guid.NewGuid();
                            Logger.Debug($"UploadBatchIdentifier Size {uploadBatchIdentifier}[{sum}] DropboxFileBatchSize [{Configuration.DropboxFileBatchSize}] List[{listResults.Count}] IsAddingCompleted [{fileBatchRequestAdd.IsAddingCompleted}]");
                            
                            this.FinishUploadBatch(listResults);
                            sum = 0;
                            listResults = new List<ChunkUploadResult>();
                            Logger.Debug($"UploadBatchIdentifier Size Done {uploadBatchIdentifier}");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "UploadThreadError " + ex.Message);

                        // For an AggregateException the first inner exception supplies the
                        // message; only the current item is reported as 500.
                        if (ex is AggregateException)
                            ex = ex.InnerException;

                        this.ProcessConflictUpdateFile(result, 500, "Exception:" + ex.Message);
                    }
                }

                // The queue is closed and empty here; sessions still held in listResults, below
                // both thresholds, are committed next.
                Logger.Debug($"fileBatchRequestAdd leaving loop");
                
                // Process left overs
                foreach (var batch in listResults.Batch(Configuration.DropboxFileBatchSize))
                {
                    var uploadBatchIdentifier = Guid.NewGuid();
                    Logger.Debug($"UploadBatchIdentifier Leftovers {uploadBatchIdentifier} Count[{batch.Count()}]");

                    FinishUploadBatch(listResults);

                    Logger.Debug($"UploadBatchIdentifier Leftovers Done {uploadBatchIdentifier}");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error " + ex.Message);
                throw;
            }
            finally
            {
                // Both queues are closed here, so the retry consumer ends once its queue is empty;
                // then DrainQueues is released.
                fileBatchRequestAdd.CompleteAdding();
                fileBatchRequestRetry.CompleteAdding();

                FinishedAddingFileEvent?.Set();
            }
            Logger.Debug("Finished Processing");
        }

        /// <summary>
        /// Applies a batch commit's outcome to each session. Entries are paired with the submitted
        /// sessions by index, so they must come back in submission order. Successes record ids and
        /// apply ACLs, too-many-write failures are requeued, and the rest are reported with an
        /// error message.
        /// </summary>
        private void ProcessConflictUpdateFile(List<ChunkUploadResult> uploadChunkResults, List<UploadSessionFinishBatchResultEntry> uploadResults)
        {
            try
            {
                this.statsManager.UpdateStatus("Processing File Uploads", MigrationState.Processing);

                for(var i = 0; i < uploadResults.Count; i++)
                {
                    var uploadResult = uploadResults[i];
                    var chunkUpload = uploadChunkResults[i];

                    int statusCode = 500;
                    string message = "Unknown";

                    try
                    {
                        Logger.Debug($"ProcessConflictUpdateFile [{chunkUpload.DocumentId}]");
                        if (uploadResult.IsSuccess)
                        {
                            statusCode = 200;
                            message = "File uploaded";
                            
                            // get the sharedFolderId from the result
                            // if this item belongs to a shared folder in dropbox then
                            // we use the folder acl as the destination acl
                            var parentId = uploadResult?.AsSuccess?.Value?.AsFile?.SharingInfo?.ParentSharedFolderId;
                            var fileId = uploadResult?.AsSuccess?.Value?.AsFile?.Id;

                            ItemResultsHelper.TrackDocumentsIds(Configuration, myImportName, chunkUpload.Title, chunkUpload.OriginalUriLocation, DropboxHelper.BuildFileLink(uploadResult?.AsSuccess?.Value?.AsFile?.PathDisplay, uploadResult?.AsSuccess?.Value?.AsFile?.Name), string.Empty, string.Empty, fileId, chunkUpload.OriginalLocation);

                            List<AclItem> destination = null;

                            if (!string.IsNullOrEmpty(parentId))
                            {
                                destination = DropboxDatabaseHelper.GetDropboxItem(this.AccessDropboxItem, "InternalDocumentId", parentId)?.FirstOrDefault()?.SharedMembersDestination ?? new List<AclItem>();
                            }

                            // With no shared parent the destination stays null and the source ACLs
                            // are diffed against nothing.
                            this.SetAclList(chunkUpload.Acls, destination, fileId, chunkUpload.DocumentId, destination == null);
                        }
                        else if (uploadResult.IsFailure)
                        {
                            Logger.Debug($"uploadResult {uploadResult.AsFailure.Value}");

                            message = ErrorMessageHelper.GetUploadSessionErrorMessage(uploadResult, message);
                            // Any path failure is reported with the fixed text "File Name Too
                            // large", replacing the helper's message.
                            message = (uploadResult.AsFailure.Value.IsPath) ? $"File Name Too large" : message;

                            if (uploadResult.AsFailure.Value.IsPath && uploadResult.AsFailure.Value.AsPath.Value.IsTooManyWriteOperations)
                            {
                                // Queued sessions skip reporting here;
                                // ProcessDropboxSharingChanges reports them after the single
                                // retry.
                                if (this.RetryFileUploadSessionFinish(chunkUpload, message))
                                {
                                    continue;
                                }
                            }
                            else if (uploadResult.AsFailure.Value.IsTooManyWriteOperations)
                            {
                                message = $"Too may write operations on the same file at once.";

                                if (this.RetryFileUploadSessionFinish(chunkUpload, message))
                                {
                                    continue;
                                }
                            }
                        }

                        ProcessConflictUpdateFile(chunkUpload, statusCode, message);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, $"ProcessConflictUpdateFile Unknown exception:" + ex.GetMessage());
                        // The inner catch reports the item with whatever status and message had
                        // been reached, so one bad entry does not stop the rest.
                        ProcessConflictUpdateFile(chunkUpload, statusCode, message);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"ProcessConflictUpdateFile in Result Query");
            }
        }

        /// <summary>
        /// Puts a session on the retry queue and returns true; a rejected add throws. The attempt
        /// number is only logged.
        /// </summary>
        private bool RetryFileUploadSessionFinish(ChunkUploadResult chunkUploadResult, string message)
        {
            int retryNumber = chunkUploadResult.RetryAttempt;
            
            Logger.Debug($"RetryFileUploadSessionFinish [{chunkUploadResult.DocumentId}] Attempt[{retryNumber}]");

            if(!this.fileBatchRequestRetry.TryAdd(chunkUploadResult))
            {
                throw new Exception($"Failed to retry Upload Session Finish [{chunkUploadResult.DocumentId}] add item to retry not responding.");
            }
            return true;
        }

        /// <summary>
        /// Handles one batch of folder results. Each result is paired by position with the entry
        /// sent, whose key is the target path and value the source location. Conflicts are reported
        /// as 201, too-many-write entries are requeued while the queue is open, and other failures
        /// throw and stop the batch.
        /// </summary>
        private void ProcessFolderConflicts(IEnumerable<KeyValuePair<string, string>> listFolders, List<CreateFolderBatchResultEntry> lstFolder, IEnumerable<InternalDocument> currentFolderList)
        {
            if (lstFolder == null)
            {
                throw new Exception($"Folder Batch List is Null.");
            }

            // An empty result list, as left by the polling fallback in CreateFolderBatch, is not
            // an error; those folders are handled by the consumer.
            var size = lstFolder.Count();
            if(size == 0)
            {
                Logger.Debug($"Folder Batch List is empty Nothing to do here.");
                return;
            }

            Logger.Debug($"Folder Batch List [{lstFolder.Count}].");

            this.statsManager.UpdateStatus($"Processing Folder Conflicts [{size}]", MigrationState.Processing);

            for (var i = 0; i < lstFolder.Count; i++)
            {
                var keyValue = listFolders.ElementAt(i);

                var dropboxMessage = "Unknown";

                try
                {
                    if (lstFolder[i].IsFailure)
                    {
                        bool notRaiseException = true;
                        dropboxMessage = ErrorMessageHelper.GetCreateFolderErrorMessage(lstFolder[i], dropboxMessage);

                        if (lstFolder[i].AsFailure.Value.IsPath)
                        {
                            Logger.Debug(lstFolder[i].AsFailure.Value);

                            if (lstFolder[i].AsFailure.Value.AsPath.Value.IsConflict)
                            {
                                notRaiseException = false;
                                dropboxMessage = "Already Exists in Dropbox Target";

                                ProcessResultsCatchError(keyValue.Value, 201, dropboxMessage, null, 0);
                            }
                            else if (lstFolder[i].AsFailure.Value.AsPath.Value.IsTooManyWriteOperations)
                            {
                                dropboxMessage = $"Too may write operations on the same file at once.";
                                notRaiseException = false;
                                // Once the folder queue is closed, the entry falls through with no
                                // exception and no result recorded.
                                if (!this.folderBatchRequestAdd.IsAddingCompleted)
                                {
                                    this.folderBatchRequestAdd.Add(new KeyValuePair<string, string>(keyValue.Key, keyValue.Value));
                                    continue;
                                }
                            }

                            Logger.Debug($"Folder Create Batch Error [{dropboxMessage}] in path [{keyValue.Value}] FAILURE");
                        }

                        if (notRaiseException)
                        {
                            // Any failure not handled above becomes an exception that ends this
                            // batch and propagates through RegisterDocumentItems.
                            throw new Exception(dropboxMessage);
                        }
                    }
                    else if (lstFolder[i].IsSuccess)
                    {
                        ProcessFolderConflicts(lstFolder[i]?.AsSuccess?.Value?.Metadata, keyValue.Key);
                    }
                }
                catch(Exception ex)
                {
                    Logger.Error(ex, "ProcessFolderConflicts Batch result not found in drop list");
                    throw;
                }
            }
        }

        /// <summary>
        /// Records a created folder: the cache entry for the target path gets the Dropbox id, path
        /// and shared-folder ids. Ids and link are tracked and the source document is reported as
        /// 200 with size 0. Folders are shared afterwards on the business path only.
        /// </summary>
        private void ProcessFolderConflicts(FolderMetadata dropboxFolder, string identifier)
        {
            if (dropboxFolder == null)
            {
                throw new Exception("ProcessFolderConflict returned no information about the created folder");
            }

            InternalDropboxItem itemDropbox = DropboxDatabaseHelper.GetInternalDropboxItemById(this.AccessDropboxItem, identifier, this.Configuration, objUser.ImportName);

            itemDropbox.DropboxId = dropboxFolder.Id;
            itemDropbox.DropboxParentSharedFolderId = dropboxFolder.ParentSharedFolderId;
            itemDropbox.DropboxPathDisplay = dropboxFolder.PathDisplay;
            itemDropbox.DropboxSharedFolderId = dropboxFolder.SharedFolderId;

            DropboxDatabaseHelper.AddUpdateItemCache(itemDropbox);

            // The tracked link is "id:" followed by the display path.
            ItemResultsHelper.TrackDocumentsIds(Configuration, myImportName, dropboxFolder.Name, itemDropbox.InternalDocumentOriginalUriLocation, "id:" + dropboxFolder.PathDisplay, string.Empty, string.Empty, dropboxFolder.Id, itemDropbox.InternalDocumentOriginalLocation);

            ItemResultsHelper.ProcessResults(
                Configuration,
                this.AccessDocs,
                this.statsManager,
                new BatchResult[]
                {
                    new BatchResult(itemDropbox.InternalDocumentId, 200, "Folder Created", null, null)
                },
                MessageType.Document,
                new IImportMessage[] { new ImportMessageBase(itemDropbox.InternalDocumentId, 0) },
                this.objUser.ImportName);

            if (this.IsBusiness)
            {
                // perform acl list on this item 
                this.SetDropboxAclList(itemDropbox);
            }
        }

        /// <summary>
        /// Applies file-level sharing in the order add, change, remove. All additions go in one
        /// AddFileMembers call. Changes and removals are sent member by member. Each failure is
        /// logged and swallowed so later steps still run.
        /// </summary>
        private void AddChangeRemoveAclsV3(string dropboxId, List<AclItem> aclShouldBeRemoved, List<AclItem> aclShouldBeChanged, List<AclItem> aclShouldBeAdded, string originalId)
        {
            if (string.IsNullOrEmpty(dropboxId))
            {
                Logger.Debug("Document Id has no sharing folder Id [" + originalId + "]");
                return;
            }

            if (!aclShouldBeAdded.IsNullOrEmpty())
            {
                // add new sharings
                try
                {
                    List<MemberSelector> members = this.GenerateDropboxMemberSelectors(aclShouldBeAdded);

                    // The counts differ when some ACLs could not be mapped to a selector; those
                    // are only logged.
                    if (members.Count != aclShouldBeAdded.Count)
                    {
                        Logger.Debug($"Not all members where processed [{aclShouldBeAdded.Count}] processed [{members.Count}]");
                    }

                    if (members.Any())
                    {
                        var addArg = new AddFileMemberArgs(dropboxId, members, null, this.Configuration.DropboxSendEmailNotification);

                        this.processorDocuments.AddFileMembers(this.dropboxClient, addArg);

                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Adding Acl Permissions Error {ex.Message}");
                }
            }
            if (!aclShouldBeChanged.IsNullOrEmpty())
            {

                foreach (var dropboxFileRoleAccess in this.GenerateDropboxAccessLevelSelectors(aclShouldBeChanged))
                {
                    // update role 
                    try
                    {
                        this.processorDocuments.UpdateFileMember(this.dropboxClient, new UpdateFileMemberArgs(dropboxId, dropboxFileRoleAccess.Key, dropboxFileRoleAccess.Value));
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, $"Updating Acl Permissions Error {ex.Message}");
                    }
                }
            }
            if (!aclShouldBeRemoved.IsNullOrEmpty())
            {
                // removed sharings that are no longer on the list
                foreach (MemberSelector memberSelector in this.GenerateDropboxMemberSelectors(aclShouldBeRemoved))
                {
                    try
                    {
                        this.processorDocuments.RemoveFileMember(this.dropboxClient, new RemoveFileMemberArg(dropboxId, memberSelector));
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, $"Removing Acl Permissions Error {ex.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// Reports one session's outcome. The value of the field named FileSize in the commit's
        /// first property group is passed in the hash position, and the size counts only on status
        /// 200. Errors, such as a null result, are logged and not thrown.
        /// </summary>
        private void ProcessConflictUpdateFile(ChunkUploadResult resultChunk, int statusCode, string message)
        {
            try
            {
                var fileMetaData = resultChunk?.UploadSessionFinishArg?.Commit?.PropertyGroups?.FirstOrDefault()?.Fields?.Where(a => "FileSize".Equals(a.Name))?.FirstOrDefault();

                this.ProcessResultsCatchError(
                    resultChunk.DocumentId,
                    statusCode,
                    message,
                    fileMetaData?.Value,
                    statusCode == 200 ? resultChunk.FileSize : 0);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "ProcessConflictUpdateFile " + ex.Message);
            }
        }

        /// <summary>
        /// Writes one result and one import message; the size is recorded only for 200, e.g. a 201
        /// with size 5 records 0.
        /// </summary>
        private void ProcessResultsCatchError(string identifier, int statusCode, string message, string hash, long size)
        {
            ItemResultsHelper.ProcessResults(
                Configuration, 
                this.AccessDocs, 
                this.statsManager, 
                new BatchResult[]
                {
                    new BatchResult(identifier, statusCode, message, null, hash)
                },
                MessageType.Document,
                new IImportMessage[] { new ImportMessageBase(identifier, statusCode == 200 ? size : 0) },
                this.objUser.ImportName);
        }

        /// <summary>
        /// Applies folder-level sharing in the order add, remove, change, logging and swallowing
        /// each step's errors. When getFolderAcls is set it returns the folder's current ACLs from
        /// Dropbox. Otherwise, or on any read error or missing id, it returns an empty list, which
        /// callers store as the destination.
        /// </summary>
        private List<AclItem> AddChangeRemoveAclsV4(string dropboxSharedFolderId, List<AclItem> aclShouldBeRemoved, List<AclItem> aclShouldBeChanged, List<AclItem> aclShouldBeAdded, string originalId, bool getFolderAcls)
        {
            if (string.IsNullOrEmpty(dropboxSharedFolderId))
            {
                Logger.Debug("Shared folder Id is empty for document " + originalId);
                return new List<AclItem>();
            }

            if (!aclShouldBeAdded.IsNullOrEmpty())
            {
                // add new sharings
                try
                {
                    var addArg = new AddFolderMemberArg(dropboxSharedFolderId, this.GenerateDropboxMemberAdder(aclShouldBeAdded), this.Configuration.DropboxSendEmailNotification, null);

                    // No call is made when none of the ACLs could be mapped to a member.
                    if (addArg?.Members?.Any() == true)
                    {
                        this.processorDocuments.AddFolderMembers(this.dropboxClient, addArg);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Adding Acl Permissions Error {ex.Message}");
                }
            }
            if (!aclShouldBeRemoved.IsNullOrEmpty())
            {
                // removed sharings that are no longer on the list
                try
                {
                    this.RemoveFolderMembers(dropboxSharedFolderId, aclShouldBeRemoved);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Removing Folder Acl Permissions Error {ex.Message}");
                }
            }
            if (!aclShouldBeChanged.IsNullOrEmpty())
            {
                // update role 
                try
                {
                    this.UpdateFolderMembers(dropboxSharedFolderId, aclShouldBeChanged);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Updating Acl Permissions Error {ex.Message}");
                }
            }
            if (getFolderAcls)
            {
                try
                {
                    return this.processorDocuments.GetFolderAcls(this.dropboxClient, dropboxSharedFolderId) ?? new List<AclItem>();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Getting Folder Acl Permissions Error {ex.Message}");
                }
            }
            return new List<AclItem>();
        }

        /// <summary>
        /// Loads every folder record for this import name rather than the given ids and registers
        /// them. For Google Drive sources the records go through the multiple-parent resolver
        /// first; ToDictionary throws if two records share an OriginalLocation.
        /// </summary>
        private void ProcessFolderDocuments(List<string> documentIds)
        {
            Logger.Debug("Start Processing Folder Documents");

            var filter = new Dictionary<string, object>
            {
                { Constants.IMPORT_NAME, this.objUser.ImportName },
                { "IsFolder", true }
            };

            IEnumerable<InternalDocument> documents = this.AccessDocs.GetObjectsDeferred<InternalDocument>(filter, null, false, -1);

            if (this.Configuration.MigrationPlatform.Equals(MigrationPlatformExport.GoogleDrive))
            {
                var resolver = new GoogleMultipleParentDuplicateItemResolver(documents.ToList().ToDictionary(a => a.OriginalLocation, a => a));
                this.RegisterDocumentItems(resolver.ProcessToList());
                return;
            }

            this.RegisterDocumentItems(documents.ToList());
        }

        /// <summary>
        /// Uploads one non-folder document and queues its open session for a batched commit;
        /// folders are ignored here. Any exception is reported as 500 for that document and not
        /// rethrown, so it never sets the run's failure.
        /// </summary>
        private void ProcessDocument(InternalDocument objDocument, DisposableStreamGetter streamGetter)
        {
            try
            {
                if (!objDocument.IsFolder)
                {
                    Logger.Debug("Uploading Document " + objDocument.Id);
                    this.statsManager.UpdateStatus(string.Format("Uploading Documents [{0}]", Interlocked.Increment(ref this.updateCounter)), MigrationState.Processing);

                    ChunkUploadResult result = this.UploadDocument(objDocument, streamGetter, null);
                    if (result != null)
                    {
                        Logger.Debug("Queued Upload Finish " + objDocument.Id);
                        // Sessions are only queued while the add queue accepts items; a rejected
                        // add becomes a 500 for this document through the catch.
                        if (!this.fileBatchRequestAdd.TryAdd(result))
                        {
                            throw new Exception($"Failed to retry Upload Session Finish [{result.DocumentId}] add item to retry not responding.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Failed to upload document [" + objDocument.Title + "] Id [" + objDocument.Id + "] Error " + ex.Message);
                ItemResultsHelper.ProcessResults(this.Configuration, this.AccessDocs, this.statsManager, new BatchResult[]
                {
                    new BatchResult(objDocument.Id, 500, ex.Message, null, null)
                }, MessageType.Document, this.objUser.ImportName);
            }
        }

        /// <summary>
        /// Commits a group of sessions in one batch call. When Dropbox returns a job id it polls
        /// every 10 seconds until DropboxBatchTimeoutCheck milliseconds have passed. With 60000,
        /// that is roughly six polls. If the launch or a poll throws, every session in the group
        /// goes to the retry queue.
        /// </summary>
        private void FinishUploadBatch(List<ChunkUploadResult> uploadChunkResults)
        {
            try
            {
                if (uploadChunkResults.Count == 0)
                {
                    Logger.Debug("Upload Batch is empty Nothing to do here.");
                    return;
                }

                Logger.Debug($"Finishing Upload Batch [{uploadChunkResults.Count}]");

                UploadSessionFinishBatchLaunch batchLaunch = this.processorDocuments.UploadSessionFinishBatch(this.dropboxClient, new UploadSessionFinishBatchArg(uploadChunkResults.Select(a => a.UploadSessionFinishArg)));

                if (batchLaunch != null && batchLaunch.IsAsyncJobId)
                {
                    var sw = Stopwatch.StartNew();

                    UploadSessionFinishBatchJobStatus resultCheck = null;
                    while (sw.Elapsed < TimeSpan.FromMilliseconds(Configuration.DropboxBatchTimeoutCheck))
                    {
                        resultCheck = this.processorDocuments.UploadSessionFinishBatchCheck(this.dropboxClient, new PollArg(batchLaunch.AsAsyncJobId.Value));
                        if (resultCheck == null)
                        {
                            Logger.Warn("Check Upload Batch was not returned.");
                            // A missing poll result ends polling; resultCheck stays null and the
                            // group is reported as not completed below.
                            break;
                        }

                        if (resultCheck.IsInProgress)
                        {
                            Logger.Debug("Waiting Upload Batch Job Id " + batchLaunch.AsAsyncJobId.Value);
                            this.statsManager.UpdateStatus("Waiting Upload Batch", MigrationState.Processing);
                            Thread.CurrentThread.Join(10 * 1000);
                        }
                        else
                        {
                            if (resultCheck.IsComplete)
                            {
                                Logger.Debug("Completed Upload Batch Job Id " + batchLaunch.AsAsyncJobId.Value);
                                break;
                            }

                            Logger.Debug("Upload Batch Job Id " + batchLaunch.AsAsyncJobId.Value + " returned an unknown status");
                            break;
                        }
                    }

                    sw.Stop();

                    Logger.Debug($"UploadSessionFinishBatch Stop Watch elapse [{sw.Elapsed}]");

                    if (resultCheck != null && resultCheck.IsComplete)
                    {
                        if (resultCheck?.AsComplete?.Value?.Entries != null)
                        {
                            this.ProcessConflictUpdateFile(uploadChunkResults, resultCheck.AsComplete.Value.Entries.ToList());
                        }
                        else
                        {
                            // A complete job without entries leaves no way to pair results, so
                            // every session is reported as 500.
                            uploadChunkResults.ForEach(result => this.ProcessConflictUpdateFile(result, 500, "Upload Batch returned no entries"));
                        }
                    }
                    else
                    {
                        // Timeout or unknown status reports every session in the group as 500
                        // after a warning that shows the job id.
                        PrintTimeoutWarning("UploadSessionFinishBatch", batchLaunch.AsAsyncJobId.Value, sw.Elapsed);
                        uploadChunkResults.ForEach(result => this.ProcessConflictUpdateFile(result, 500, "Upload Batch did not complete"));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"FinishUploadBatch Error Count [{uploadChunkResults.Count}]");
                uploadChunkResults.ForEach(result =>
                {
                    Logger.Debug("Adding Upload Finish Retry [" + result.DocumentId + "]");
                    this.fileBatchRequestRetry.Add(result);
                });
            }
        }

        /// <summary>
        /// Logs a polling timeout; the second argument carries the async job id, not a member
        /// count.
        /// </summary>
        private void PrintTimeoutWarning(string path, string membersRemaining, TimeSpan timeSpan)
        {
            Logger.Warn($"[{path}] shared with Id [{membersRemaining}] timeout [{this.Configuration.DropboxBatchTimeoutCheck}] elapse time [{timeSpan}]");
        }

        /// <summary>
        /// Removes each resolvable member from a shared folder without leaving a copy. Asynchronous
        /// removals are polled every 10 seconds until the configured timeout. Each member's failure
        /// is logged without stopping the others.
        /// </summary>
        private void RemoveFolderMembers(string dropboxSharedFolderId, List<AclItem> aclItems)
        {
            foreach (MemberSelector memberSelector in this.GenerateDropboxMemberSelectors(aclItems))
            {
                try
                {
                    LaunchResultBase resultRemove = this.processorDocuments.RemoveFolderMember(this.dropboxClient, new RemoveFolderMemberArg(dropboxSharedFolderId, memberSelector, false));

                    if (resultRemove != null && resultRemove.IsAsyncJobId)
                    {
                        var sw = Stopwatch.StartNew();

                        RemoveMemberJobStatus resultCheck = null;
                        while (sw.Elapsed < TimeSpan.FromMilliseconds(Configuration.DropboxBatchTimeoutCheck))
                        {
                            resultCheck = this.processorDocuments.CheckRemoveMemberJobStatus(this.dropboxClient, new PollArg(resultRemove.AsAsyncJobId.Value));
                            if (resultCheck == null)
                            {
                                Logger.Warn("Check Remove Member Job Status was not returned.");
                                break;
                            }

                            ErrorMessageHelper.LogRemoveMemberFailure(resultCheck);

                            if (resultCheck.IsInProgress)
                            {
                                var inProgress = $"Batch is taking longer task [{sw.Elapsed}] Retry in 10 Seconds";

                                Logger.Debug("Waiting Remove Member Job Id " + resultRemove.AsAsyncJobId.Value + " " + inProgress);

                                Thread.CurrentThread.Join(10 * 1000);
                            }
                            else if (resultCheck.IsComplete)
                            {
                                MemberAccessLevelResult accessResult = resultCheck.AsComplete.Value;
                                if (accessResult == null)
                                {
                                    break;
                                }

                                // Names the member by email, or by Dropbox id, only for the log
                                // line.
                                string memberName = (memberSelector.IsEmail ? memberSelector.AsEmail.Value : null)
                                    ?? (memberSelector.IsDropboxId ? memberSelector.AsDropboxId.Value : null);

                                Logger.Debug($"Remove Member Job Id [{resultRemove.AsAsyncJobId.Value}] Member [{memberName}] Access [{accessResult.AccessLevel}]");
                                break;
                            }
                            else
                            {
                                break;
                            }
                        }

                        sw.Stop();

                        Logger.Debug($"Remove Member Stop Watch elapse [{sw.Elapsed}]");

                        if (resultCheck != null && !resultCheck.IsComplete)
                        {
                            PrintTimeoutWarning("RemoveFolderMember", resultRemove.AsAsyncJobId.Value, sw.Elapsed);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Remove Folder Member Error " + ex.GetMessage());
                }
            }
        }

        /// <summary>
        /// Creates a batch of folders and returns one result per path, in order. The request forces
        /// an asynchronous job without autorename, so the launch returns a job id that is polled
        /// every 10 seconds. A failed job, a missing poll result or a result count different from
        /// the paths sent throws.
        /// </summary>
        private List<CreateFolderBatchResultEntry> CreateFolderBatch(IEnumerable<KeyValuePair<string, string>> dropFolders)
        {
            var batchRequest = new CreateFolderBatchArg(dropFolders.Select(a => a.Key), false, true);

            var lstFolder = new List<CreateFolderBatchResultEntry>();
            try
            {
                var batchAccepted = this.processorDocuments.CreateFolderBatch(this.dropboxClient, batchRequest);
                if (batchAccepted != null && batchAccepted.IsAsyncJobId)
                {
                    var sw = Stopwatch.StartNew();

                    CreateFolderBatchJobStatus resultCheck = null;
                    while (sw.Elapsed < TimeSpan.FromMilliseconds(Configuration.DropboxBatchTimeoutCheck))
                    {
                        resultCheck = this.processorDocuments.CreateFolderBatchCheck(this.dropboxClient, batchAccepted.AsAsyncJobId.Value);
                        if (resultCheck == null)
                        {
                            throw new Exception("Check Batch was not returned.");
                        }

                        if (resultCheck.IsFailed)
                        {
                            Logger.Debug($"CreateFolderBatchResult Failed [{batchAccepted.AsAsyncJobId.Value}] [{resultCheck.AsFailed.Value}]");

                            throw new Exception($"CreateFolderBatchResult Failed [{batchAccepted.AsAsyncJobId.Value}] [{resultCheck.AsFailed.Value}]");
                        }
                        if (resultCheck.IsInProgress)
                        {
                            var inProgress = $"Batch is taking longer task [{sw.Elapsed}] Retry in 10 Seconds";

                            Logger.Debug("Waiting Folder Batch Job Id " + batchAccepted.AsAsyncJobId.Value + " " + inProgress);

                            Thread.CurrentThread.Join(10 * 1000);

                        }
                        else if (resultCheck.IsComplete)
                        {
                            Logger.Debug($"Completed Folder Batch Job Id [{batchAccepted.AsAsyncJobId.Value}]");
                            lstFolder.AddRange(resultCheck.AsComplete.Value.Entries);
                            break;
                        }
                    }

                    sw.Stop();

                    Logger.Debug($"CreateFolderBatchResult Stop Watch elapse [{sw.Elapsed}]");

                    if (resultCheck != null && !resultCheck.IsComplete)
                    {
                        PrintTimeoutWarning("Batch Job", batchAccepted.AsAsyncJobId.Value, sw.Elapsed);
                    }
                }

                // After a timeout no entries were collected, so the count check throws rather than
                // returning a partial list.
                if (batchRequest.Paths.Count() != lstFolder.Count())
                {
                    throw new Exception($"Folder Batch Not All folders were processed Sent [{ batchRequest.Paths.Count()}] Got [{lstFolder.Count}]");
                }
            }
            catch (Exception ex)
            {
                // Only polling errors fall back to one-by-one creation; every other error,
                // including the count mismatch, is rethrown.
                if (!DropboxHelper.IsInternalErrorPollingError(ex))
                {
                    throw;
                }

                // if we have a pooling error then
                // we add the Go One by One
                dropFolders.ForEach(folder =>
                {
                    if (!this.folderBatchRequestAdd.IsCompleted)
                    {
                        this.folderBatchRequestAdd.Add(new KeyValuePair<string, string>(folder.Key, folder.Value));
                    }
                });
            }

            return lstFolder;
        }

        /// <summary>
        /// Shares the folder and returns its shared folder id
        /// </summary>
        private string ShareFolder(string folder)
        {
            try
            {
                // sharing folder //The default behavior is that other members' changes can only be seen by other members once accept_invitation has been called.
                ShareFolderLaunch resultSharing = this.processorDocuments.ShareFolder(this.dropboxClient, new ShareFolderArg(folder));

                string id = null;

                if (resultSharing != null)
                {
                    if (resultSharing.IsAsyncJobId)
                    {
                        var sw = Stopwatch.StartNew();

                        ShareFolderJobStatus resultCheck = null;
                        while (sw.Elapsed < TimeSpan.FromMilliseconds(Configuration.DropboxBatchTimeoutCheck))
                        {
                            resultCheck = this.processorDocuments.CheckShareJobStatus(this.dropboxClient, new PollArg(resultSharing.AsAsyncJobId.Value));
                            if (resultCheck == null)
                            {
                                Logger.Warn("Check Share Job Status was not returned.");
                                break;
                            }

                            if (resultCheck.IsFailed)
                            {
                                Logger.Debug($"Share Job Status Failed [{resultCheck.AsFailed.Value}] Path [{folder}]");
                                break;
                            }

                            if (resultCheck.IsInProgress)
                            {
                                Logger.Debug($"Share Job Status Waiting JobId[{folder}]");
                                Thread.CurrentThread.Join(10 * 1000);
                            }
                            else if (resultCheck.IsComplete)
                            {
                                Logger.Debug($"Share Job Status Complete [{folder}]");
                                id = resultCheck.AsComplete.Value.SharedFolderId;
                                break;
                            }
                        }

                        sw.Stop();

                        Logger.Debug($"Share Job Status Stop Watch elapse [{sw.Elapsed}]");

                        if (resultCheck != null && !resultCheck.IsComplete)
                        {
                            PrintTimeoutWarning("Batch Job", resultSharing.AsAsyncJobId.Value, sw.Elapsed);
                        }
                    }
                    else if (resultSharing.IsComplete)
                    {
                        id = resultSharing.AsComplete.Value.SharedFolderId;
                    }
                }

                return id;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"ShareFolder Error [" + ex.GetMessage() + "]");
            }
            return null;
        }

        /// <summary>
        /// Updates each member's access level. The request uses the member selector built from the
        /// ACL. A member with a missing level or selector is logged and skipped.
        /// </summary>
        private void UpdateFolderMembers(string dropboxSharedFolderId, List<AclItem> aclItems)
        {
            foreach (AclItem acl in aclItems)
            {
                try
                {
                    AccessLevel level = DropboxHelper.GetAccessLevel(acl.Role);
                    MemberSelector member = this.GenerateDropboxMemberSelector(acl);
                    if (level == null || member == null)
                    {
                        Logger.Debug($"Cant update member [{acl}]");
                        continue;
                    }

                    Logger.Debug("Updating folder [" + dropboxSharedFolderId + "] member " + acl.ToString());

                    MemberAccessLevelResult result = this.processorDocuments.UpdateFolderMember(this.dropboxClient, new UpdateFolderMemberArg(dropboxSharedFolderId, member, level));

                    Logger.Debug($"Updated folder [{dropboxSharedFolderId}] member [{acl.ToString()}] access [{result.AccessLevel}]");
                }
                catch (Exception ex)
                {
                    // One member's failure is logged and the loop continues with the next ACL.
                    Logger.Error(ex, "Updating folder member error " + dropboxSharedFolderId);
                }
            }
        }

        /// <summary>
        /// Gets a list of Uploaded Documents to a given folder using the parent folder as a key
        /// </summary>
        /// <param name="folderId"></param>
        public List<UploadedDocument> ReprocessDocuments(string folderId)
        {
            // Selects every record of this import name whose parent folder id equals folderId.
            var tableEntries = this.AccessDocs.GetEntries(new Dictionary<string, object>
            {
                { Constants.IMPORT_NAME, this.objUser.ImportName },
                { InternalDocument.FIELDNAME_PARENT_FOLDER_ID, folderId }
            }, false);

            var uploadedDocuments = new List<UploadedDocument>();
            foreach (TableEntry tableEntry in tableEntries)
            {
                if (Core.Controller.Stop)
                    throw new Exception("Process Cancelled");

                var internalDocument = new InternalDocument(this.Configuration, this.objUser.ImportName);
                // Records that fail to load are skipped without a result.
                if (!internalDocument.Load(tableEntry.Id))
                {
                    continue;
                }
                // Sharing is dropped and the record id replaces OriginalLocation, so the property
                // search and the stored source id both use the record id.
                internalDocument.AclList = new List<AclItem>();
                internalDocument.OriginalLocation = internalDocument.Id;
                // A null stream getter selects the byte-array branch, which finishes the upload at
                // once and appends to uploadedDocuments.
                this.UploadDocument(internalDocument, null, uploadedDocuments);
            }

            return uploadedDocuments;
        }

        /// <summary>
        /// Matches a team folder whose name equals the import name, ignoring case; a folder with an
        /// empty name never matches.
        /// </summary>
        private bool DropboxHasTeam(TeamFolderMetadata teamFolderMetadata)
        {
            return !string.IsNullOrEmpty(teamFolderMetadata.Name) && teamFolderMetadata.Name.Equals(this.myImportName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
