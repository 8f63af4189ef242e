/*
 * Exports the folders and files of one Google Drive user, or of one shared drive, into the
 * migration's internal document store through the Drive v2 API. The constructor picks the account
 * to act as and builds the Drive service for it. ExportUser then checks the sharing policy and the
 * root folder, and lets the base class collect folders. Next it registers those folders through
 * FixOrphandedFolders and lists each folder's files with ListDriveItems. Every item goes through
 * AddDocumentsRecursive, which filters it, drops duplicates via _processedIds and migration
 * history, works out the owner and ACLs, adds comments and saves the document.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.Extensions;
using mireza.Migration.Google;
using Google;
using Google.Apis.Drive.v2.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using LogManager = NLog.LogManager;

/// <summary>
///     Migrates Google Drive Documents i.e. where type is document
/// </summary>
internal sealed class GoogleDriveUserExporter : DocumentMigrationBase
{
    #region private Fields

    private static readonly NLog.Logger _logger =
        LogManager.GetLogger(nameof(GoogleDriveUserExporter));

    /// <summary>
    /// Optional import monitor. Every use is guarded by a null check, so a null monitor turns off
    /// the stream delegates, stored-id processing and import checks.
    /// </summary>
    private readonly IImportMonitor _monitor;

    /// <summary>
    /// To Avoid looping bug
    /// </summary>
    private readonly HybridSet<string> _processedIds = new HybridSet<string>(false);

    /// <summary>
    /// Built by ApplyUserUserDriveService for the current UserName. One of its members is handed to
    /// the monitor as the source stream getter.
    /// </summary>
    private CalendarAttachmentSource _attachmentSource;
    /// <summary>
    /// Real id of the acting account's My Drive root, fetched at the start of ExportUser.
    /// ListDriveItems compares every entry's parents against it, so it must be set before any
    /// listing.
    /// </summary>
    private string _myDriveRootFolder;
    /// <summary>
    /// True when a DocumentsPath is configured. ExportUser also forces it true for team and shared
    /// drive exports after the root check, which turns off orphaned-folder handling and owner
    /// filters in listings.
    /// </summary>
    private bool _useCustomRoot;
    /// <summary>
    /// Taken from the import side: true when the import object is a shared drive and the import
    /// platform is Google. IsTeamDriveExport, by contrast, follows the export object type.
    /// </summary>
    private readonly bool _isSharedDriveExport;

    #endregion private Fields

    #region internal Constructors

    /// <summary>
    ///     Constrctor
    /// </summary>
    /// <param name="config"></param>
    /// <param name="userConfig"></param>
    /// <param name="googleAdminService"></param>
    /// <param name="googleDriveAclReader"></param>
    /// <param name="googleUserName"></param>
    /// <param name="userStatistics"></param>
    /// <param name="importMonitor"></param>
    /// <param name="isRemigration"></param>
    internal GoogleDriveUserExporter(
        Configuration config,
        UserConfiguration userConfig,
        GoogleAdminService googleAdminService,
        GoogleDriveAclReader googleDriveAclReader,
        string googleUserName,
        UserStatistics userStatistics,
        IImportMonitor importMonitor,
        bool isRemigration) : base(config)
    {
        _user = userConfig;
        _adminService = googleAdminService;
        _googleDriveUserChecker = new GoogleUserDriveChecker(config, isRemigration);
        _userStatistics = userStatistics;
        _googleFileAclReader = googleDriveAclReader;
        _userId = userConfig.ImportName;
        // The set lives as long as this exporter, so each export key is processed at most once per
        // instance; CheckProcessedIds rejects a repeat Add.
        _processedIds = new HybridSet<string>(true);
        _monitor = importMonitor;
        _isSharedDriveExport = userConfig.ObjectType == UserType.SharedDrive && PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport);
        IsTeamDriveExport = userConfig.ExportObjectType == UserType.SharedDrive;
        // Any non-empty DocumentsPath is treated as the Drive id of a custom root folder.
        // ExportUser later fetches it and throws if Drive does not know it.
        if (!string.IsNullOrEmpty(_user.DocumentsPath))
        {
            _useCustomRoot = true;
        }

        // Account choice: a team drive export acts as the configured Google export admin.
        // Otherwise a supplied name is used as is when it is already an email, and resolved to a
        // source address when it is not. With no name, the address comes from the user
        // configuration.
        if (IsTeamDriveExport)
        {
            UserName = _configuration.GoogleExportAdminName;
        }
        else if (googleUserName != null)
        {
            UserName = googleUserName.IsValidEmail()
                ? googleUserName
                : GoogleAddressUtil.GetEmail(googleUserName, _configuration, Direction.Source);
        }
        else
        {
            UserName = GoogleAddressUtil.GetEmail(_user, _configuration, Direction.Source);
        }

        _logger.Debug("Processing User Drive: " + UserName);

        // The factory must exist before ApplyUserUserDriveService, which asks it for a Drive
        // service acting as UserName.
        _googleServiceFactory = new GoogleServiceFactory(_configuration);
        ApplyUserUserDriveService(isRemigration);
    }

    #endregion internal Constructors

    #region internal Methods

    /// <summary>
    /// Binds the Drive service and attachment source to the current UserName and points the
    /// monitor's delegates at them. ExportUser calls it again after switching UserName to the team
    /// drive owner, so all later calls act as that account.
    /// </summary>
    private void ApplyUserUserDriveService(bool isRemigration)
    {
        _userDriveService = _googleServiceFactory.Drive(UserName, isRemigration);
        _attachmentSource = new CalendarAttachmentSource(_configuration, _userDriveService, _userId, UserName, isRemigration);

        if (_monitor != null)
        {
            // The monitor reads source streams and refreshed hashes through these delegates, so
            // they must follow the current account's service.
            _monitor.SourceStreamGetter = new DisposableStreamGetter(_attachmentSource.awf);
            _monitor.GetRefreshedFileHash = new GetRefreshedSourceFileHash(RefreshSourceFileHash);
        }
    }

    /// <summary>
    ///     Checks connection to Source Drive
    /// </summary>
    internal void TestDriveConnection(bool retry)
    {
        // check connection
        var request = _userDriveService.Files.List();
        // A one-item list is enough to prove the credentials and the Drive API work; the result is
        // not used.
        request.MaxResults = 1;
        var data = request.ExecuteWithRetry(_configuration);

        // The sharing policy check, which can throw, runs only when retry is set.
        if (retry)
        {
            CheckDomainSharingPolicy();
        }
    }

    /// <summary>
    ///     Exports Google User Drive Documents
    /// </summary>
    internal void ExportUser()
    {
        // Runs before any listing, so a rejected policy stops the export before anything is saved.
        CheckDomainSharingPolicy();

        // _userEmailIdList is what the ownership checks and ACL filtering test domains against. It
        // is also merged into the shared set of source domains used for replacement.
        ProcessOwnedDomains();

        DomainReplacer.SourceDomains.UnionWith(_userEmailIdList);

        _logger.Debug("Processing Google Drive");

        // The "root" alias is resolved to its real id because listing results report parents by
        // id.
        _myDriveRootFolder = _userDriveService.Files.Get("root").ExecuteWithRetry(_configuration).Id;
        string teamDriveId = null;
        if (IsTeamDriveExport)
        {
            _userStatistics.UpdateStatus("Team Drive support for " + _user.ExportName, MigrationState.Started);
            // Team drive path: the drive is looked up by export name. AddTeamDriveOwnerIfImporting
            // returns the account that becomes UserName and outputs the permissions, which are
            // recorded only when member migration is on. The services are then rebuilt for that
            // account.
            var sharedDrive = DocumentMigrationBase.GetUserByNameTeamDrive(_configuration, _userDriveService, _user.ExportName, _userId);
            if (sharedDrive != null)
            {
                teamDriveId = sharedDrive.Id;
                var permissionsResult = DocumentMigrationBase.AddTeamDriveOwnerIfImporting(_configuration, _userDriveService, sharedDrive, ownDomainUserExpiredExports, lockedOutAccounts, out var permissions);
                UserName = permissionsResult;
                if (_configuration.MigrateTeamDriveMembers)
                {
                    RecordTeamDriveRoles(permissions);
                }
                ApplyUserUserDriveService(true);
            }
            else
            {
                // Without the drive's id there is nothing to list, so the export stops with an
                // exception.
                _logger.Warn("Could not get details for Shared Drive, it may be because this application has never performed write access actions on the Drive: " + _user.ExportName);
                throw new GoogleExporterException("Could not get details for Shared Drive, it may be because this application has never performed write access actions on the Drive: " + _user.ExportName);
            }
        }

        _userStatistics.UpdateStatus("Categorising folders", MigrationState.Started);

        _logger.Debug("Storing document off root IDs");

        //Process special folders
        FileUtils.ProcessTopLevelFolder(_configuration, _monitor, _userStatistics, _user);

        // Root choice: a custom DocumentsPath wins, then the team drive id, otherwise the "root"
        // alias. Example: a team drive export with no DocumentsPath roots at teamDriveId.
        _rootFolder = _useCustomRoot ? _user.DocumentsPath : IsTeamDriveExport ? teamDriveId : "root";
        if (_useCustomRoot)
        {
            var request1 = this._userDriveService.Files.Get(_user.DocumentsPath);
            request1.SupportsTeamDrives = IsTeamDriveExport;
            // A 404 becomes null instead of an exception, so an unknown id is reported below with
            // a clear message.
            var customRootFolder = request1.ExecuteWithRetry(_configuration, new List<HttpStatusCode> { HttpStatusCode.NotFound }, ReturnBehaviour.Null);

            if (customRootFolder == null)
            {
                var message = string.Format("{0} is not a valid Google Drive object.", _user.DocumentsPath);
                throw new GoogleExporterException(message);
            }

            // For team drives, the custom root must belong to the same drive that was resolved
            // above.
            if (IsTeamDriveExport && teamDriveId != customRootFolder.TeamDriveId)
            {
                throw new GoogleExporterException("The nominated root folder is in a different Team Drive.");
            }
        }

        // Set only after the root check, so that check still depends on DocumentsPath alone. From
        // here on, team and shared drive exports skip orphan handling and list without owner
        // filters.
        if (IsTeamDriveExport || _isSharedDriveExport)
        {
            _useCustomRoot = true;
        }

        // Runs before folder registration and file listing, which read the base class's folder
        // collections.
        AddAllDocumentsRecursive(_rootFolder, string.Empty, true, IsTeamDriveExport, teamDriveId);

        // Orphaned folders are looked for only in a plain My Drive export (no custom, team or
        // shared root), and only when enabled.
        if (_configuration.GoogleMigrateOrphanedFolders && !_useCustomRoot)
        {
            _logger.Debug("Processing orphaned folders.");
            AddOrphanedFoldersToDictionary(UserName, true);
        }

        _userStatistics.UpdateStatus("Determining all ACLs", MigrationState.Started);

        _logger.Debug("{0} folders found under '{1}' folder. Starting to process all subfolders.", _driveFolders.Count, _rootFolder);

        // Only the File and Hierarchy collection types register folders as documents. The walk
        // starts from the root, then, when orphans are migrated, from the empty-string key.
        switch (_configuration.DocumentsCollectionType)
        {
            case DocumentCollectionType.File:
            case DocumentCollectionType.Hierarchy:
                FixOrphandedFolders(_rootFolder);

                if (_configuration.GoogleMigrateOrphanedFolders && !_useCustomRoot)
                {
                    OrganiseOrphanedFolders();
                }

                break;
        }

        // Folders are registered first. The monitor then processes their stored ids and is told
        // folder processing is over before files are listed.
        if (this._monitor != null)
        {
            _monitor.ProcessStoredIds(_userStatistics, MessageType.Document);

            // Stop processing folders.

            _monitor.ProcessFolders = false;
        }

        // My Drive export: a null folderId means no parent filter, so this lists every non-trashed
        // item owned by UserName, minus the root-parent filter in ListDriveItems. Custom root:
        // only direct children of the root are listed, with no owner filter.
        if (!_useCustomRoot)
        {
            ListDriveItems(null, _rootFolder, UserName, false, false, null);
        }
        else
        {
            ListDriveItems(_rootFolder, _rootFolder, null, false, _useCustomRoot, teamDriveId);
        }

        // GoogleSaaS with all items enabled adds two passes: items shared with the account, then
        // direct children of the root the account can write to. An item seen in an earlier pass is
        // dropped by _processedIds.
        if (!_useCustomRoot && _configuration.GoogleMigrateAllDriveItems && _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleSaaS)
        {
            ListDriveItems(null, _rootFolder, null, true, false, null);
            ListDriveItems(_rootFolder, _rootFolder, null, false, false, null);
        }

        // Walks every collected folder below the root and lists its contents where allowed;
        // _rootFolder is passed as the teamDriveId argument.
        ExportFilesFromFolderRecursive(_rootFolder, string.Empty, _useCustomRoot, _rootFolder);

        if (_monitor != null)
        {
            // A second pass lets the monitor pick up the file ids stored while listing.
            _monitor.ProcessStoredIds(_userStatistics, MessageType.Document);
        }
    }

    /// <summary>
    /// Record the team drive roles
    /// </summary>
    /// <param name="permissionList"></param>
    private void RecordTeamDriveRoles(PermissionList permissionList)
    {
        // Any failure is logged and swallowed, so member recording never stops the drive export.
        try
        {
            if (permissionList == null || permissionList.Items == null)
            {
                return;
            }
            // Members are collected on one object keyed ExportName<->ImportName and saved once
            // after the loop.
            var internalTeamDriveMembers = new InternalTeamDriveMembers(_configuration, _user.ImportName)
            { Id = _user.ExportName + "<->" + _user.ImportName };
            var internalTeamDriveMembers1 = internalTeamDriveMembers;

            _logger.Debug("InternalTeamDriveMembers");
            var conflictedRoles = new Dictionary<string, string>();
            for (var index = 0; index < permissionList.Items.Count(); index++)
            {
                var item = permissionList.Items[index];
                var permission = GoogleDrivePermissionsHelper.ToPermission(item, index);
                // Only permissions whose first text is a valid email are treated as members; the
                // rest are ignored.
                if (permission.GetFirstText().IsValidEmail())
                {
                    var prefix = permission.GetFirstText().GetEmailNamePart();
                    var exportName = $"TeamDriveMember:{_userId}<->{prefix}";
                    // Members already in history are reported as already migrated and are not
                    // added again.
                    if (MigrationHistoryManager.HadHistoryResult(_configuration, _userId, exportName))
                    {
                        _logger.Trace("Record already exists for Team Driver Member " + exportName + " skipping");
                        ItemResult.SaveAlreadyMigratedResult(_configuration, _userStatistics, exportName, _userId, MessageType.PermissionContainer, true, true, "TeamDriveMember");
                        continue;
                    }
                    internalTeamDriveMembers1.AddMember(permission.GetFirstText(), permission.GetSecondText(), permission.GetThirdText());
                    _logger.Trace($"Added team driver member {permission.GetFirstText()}, {permission.GetSecondText()}, {permission.GetThirdText()}, ...");
                    // The original Google role is kept per key so it can be reported after the
                    // save.
                    conflictedRoles.Add(exportName, item.Role);
                }
            }

            // Saved before the per-member results are written, so if Save throws, no member result
            // is recorded.
            internalTeamDriveMembers1.Save();
            foreach (var itemResult in conflictedRoles)
            {
                // One status-200 result per added member, noting its original role.
                ItemResult.SaveOtherExportResult(_configuration, _userStatistics, itemResult.Key, _userId, $"Team Drove Member original role was {itemResult.Value}, role exported corrected due to conflict. ", null, 200);
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error exporting permissions, continuing without.");
        }
    }

    /// <summary>
    /// Registers the folders stored under the empty-string key of the folder map.
    /// </summary>
    private void OrganiseOrphanedFolders()
    {
        _logger.Debug("Processing orphaned folders.");

        FixOrphandedFolders(string.Empty);
    }

    private void CheckDomainSharingPolicy()
    {
        // Checked only for GoogleSaaS imports with the check enabled. Team drive exports read the
        // About data as the export admin, others as the current account.
        if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleSaaS && _configuration.GoogleCheckDomainSharing)
        {
            var about = IsTeamDriveExport ? _googleServiceFactory.Drive(_configuration.GoogleExportAdminName, true).About.Get().ExecuteWithRetry(_configuration) : _userDriveService.About.Get().ExecuteWithRetry(_configuration);

            // The export stops when the policy is "allowed" or "allowedWithWarning"; any other
            // value passes.
            if (about.DomainSharingPolicy.Equals("allowed") || about.DomainSharingPolicy.Equals("allowedWithWarning"))
            {
                throw new DocumentExporterException("The Google domain sharing policy is wrong for this migration.");
            }
        };
    }

    /// <summary>
    /// Depth-first registration over _driveFoldersDictionary, which maps a parent id to its child
    /// folders. Children are visited only when AddDocumentsRecursive returned true, so a filtered,
    /// duplicate or skipped folder prunes its whole subtree. A folder failure is rethrown from
    /// AddDocumentsRecursive and ends the walk.
    /// </summary>
    private void FixOrphandedFolders(string parentFolderId)
    {
        if (_driveFoldersDictionary.ContainsKey(parentFolderId))
        {
            foreach (var item in _driveFoldersDictionary[parentFolderId])
            {
                _logger.Debug("Adding folder " + item.Title + " - " + item.Id);

                var added = AddDocumentsRecursive(item, true);

                if (added.HasValue && added.Value)
                {
                    _logger.Debug("Processing subfolders of " + item.Title + " - " + item.Id);
                    FixOrphandedFolders(item.Id);
                }
                else
                {
                    _logger.Debug("Skipping subfolders of " + item.Title + " - " + item.Id);
                }
            }
        }
    }

    /// <summary>
    /// Walks the same parent-to-children map and lists each folder's items when allowed. Recursion
    /// into subfolders happens even when a folder's own listing is skipped. folderPath is passed on
    /// unchanged and only shows up in logs.
    /// </summary>
    private void ExportFilesFromFolderRecursive(string folderId, string folderPath, bool ignoreOwner, string teamDriveId)
    {
        if (_driveFoldersDictionary.ContainsKey(folderId))
        {
            foreach (var folder in _driveFoldersDictionary[folderId])
            {
                // With operator precedence this reads: ((non-owned contents enabled or shared
                // drive import) and GoogleSaaS) or team drive export or IsSharedDrive(folder).
                if ((_configuration.GoogleMigrateNonOwnedFolderContents || _isSharedDriveExport) && _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleSaaS
                    || IsTeamDriveExport || IsSharedDrive(folder))
                {
                    ListDriveItems(folder.Id, folderPath, null, false, ignoreOwner, teamDriveId);
                }

                ExportFilesFromFolderRecursive(folder.Id, folderPath, ignoreOwner, teamDriveId);
            }
        }
    }

    /// <summary>
    /// True when any owner entry is the authenticated account; a missing flag counts as false.
    /// </summary>
    private static bool IsSharedDrive(File item)
    {
        return item.Owners.Any(e => e.IsAuthenticatedUser ?? false);
    }

    /// <summary>
    /// Hands each listed entry to AddDocumentsRecursive as a file. ignoreOwner drops both the owner
    /// and the writer filter. Example: folderId "f1", ownerEmail null, ignoreOwner false and
    /// includeAllDriveItems false give "(trashed = false)  and 'f1' in parents and
    /// '&lt;UserName&gt;' in writers".
    /// </summary>
    internal void ListDriveItems(string folderId, string folderPath, string ownerEmail,
        bool includeAllDriveItems, bool ignoreOwner, string teamDriveId)
    {
        // Lists only non-trashed items, optionally narrowed by parent,
        // owner or writer and by sharedWithMe. Pages continue until the page token is empty.
        var request = _userDriveService.Files.List();

        request.MaxResults = _configuration.ExportGoogleDriveMaxItems;

        // Limits the response to the fields AddDocumentsRecursive and its helpers read; a field
        // not named here comes back null on the File.
        request.Fields = "nextPageToken,items(capabilities(canEdit),id,mimeType,title,parents,labels,owners,createdDate,modifiedDate,fileSize,md5Checksum,description,writersCanShare,originalFilename)";

        request.Q = "(trashed = false) ";

        // Team drive exports must opt into team drive items and scope the corpus to the given
        // drive id; for other exports these stay unset.
        request.SupportsTeamDrives = IsTeamDriveExport;
        request.IncludeTeamDriveItems = IsTeamDriveExport;
        request.Corpora = IsTeamDriveExport ? "teamDrive" : null;
        request.TeamDriveId = IsTeamDriveExport ? teamDriveId : null;

        if (folderId != null)
        {
            request.Q += $" and '{folderId}' in parents";
        }

        if (!ignoreOwner)
        {
            if (ownerEmail != null)
            {
                // The address is HTML-encoded before it goes into the quoted query term.
                request.Q += string.Format(" and '{0}' in owners", HttpUtility.HtmlEncode(ownerEmail));
            }
            else
            {
                request.Q += string.Format(" and '{0}' in writers", HttpUtility.HtmlEncode(UserName));
            }
        }

        if (includeAllDriveItems)
        {
            request.Q += " and sharedWithMe";
        }

        _logger.Debug("Getting folders for " + folderPath + " - " + request.Q);

        do
        {
            var result = request.ExecuteWithRetry(_configuration);

            // The next token is taken before the page is processed. A null page clears the token
            // and ends paging; otherwise pages go on until the API returns no token.
            if (result != null)
            {
                request.PageToken = result.NextPageToken;
                if (result.Items != null && result.Items.Any())
                {
                    _logger.Debug("Number of folders and files = {0} with parentId {1} and {2} ", result.Items.Count, folderPath, folderId);

                    foreach (var entry in result.Items)
                    {
                        // Entries with any parent equal to the My Drive root id are skipped, which
                        // needs _myDriveRootFolder to be set by ExportUser first.
                        if (entry.Parents.FirstOrDefault(DoesParentMatch) != null)
                        {
                            continue;
                        }

                        // Second trash guard, for entries whose labels say trashed even though the
                        // query filters them out.
                        if (entry.Labels?.Trashed == true)
                        {
                            continue;
                        }

                        if (!AddDocumentsRecursive(entry, false).HasValue)
                        {
                            return;
                        }
                    }
                }
            }
            else
            {
                request.PageToken = null;
            }
        } while (!string.IsNullOrEmpty(request.PageToken));
    }

    /// <summary>
    /// Pages through the Drive comments of OriginalLocation to build the document's comment list.
    /// Returns an empty list when comment export is off, when the import is not GoogleSaaS, or when
    /// the MIME type is in GoogleWebEditorMimeTypes. A comment that fails is logged and skipped. A
    /// failing request ends paging and returns what was collected so far.
    /// </summary>
    private List<DocumentComment> CopyDriveComments(InternalDocument savedDocument, Google.Apis.Drive.v2.DriveService driveService)
    {
        if (savedDocument == null)
        {
            throw new ArgumentNullException(nameof(savedDocument));
        }

        if (driveService == null)
        {
            throw new ArgumentNullException(nameof(driveService));
        }

        if (!_configuration.GoogleExportDriveFileComments || _configuration.MigrationPlatformImport != MigrationPlatformImport.GoogleSaaS)
        {
            return new List<DocumentComment>();
        }

        if (GoogleWebEditorMimeTypes.Contains(savedDocument.MimeType))
        {
            return new List<DocumentComment>();
        }

        _logger.Debug("Processing Document Comments for: " + savedDocument.Id + " - " + savedDocument.Title);

        var comments = new List<DocumentComment>();

        //https://developers.google.com/drive/web/v3/reference/comments?hl=pt-br
        try
        {
            var commentClient = driveService.Comments.List(savedDocument.OriginalLocation);
            commentClient.MaxResults = _configuration.GoogleExportDriveCommentsMaxItems;

            do
            {
                var commentList = commentClient.ExecuteWithRetry(_configuration);

                if (commentList != null)
                {
                    commentClient.PageToken = commentList.NextPageToken;
                    if (commentList.Items != null && commentList.Items.Any())
                    {
                        foreach (var comment in commentList.Items)
                        {
                            try
                            {
                                if (comment != null)
                                {
                                    // Missing dates fall back to the epoch, so every comment has
                                    // timestamps. The author email is resolved from the document's
                                    // ACLs and the user caches.
                                    var documentComment = new DocumentComment
                                    {
                                        Anchor = comment.Anchor,
                                        Author = new DocumentCommentUser
                                        {
                                            DisplayName = comment.Author.DisplayName,
                                            EmailAddress = GetEmailFromDisplayName(comment.Author, true, savedDocument)
                                        },
                                        CommentId = comment.CommentId,
                                        Content = comment.Content,
                                        CreatedDate = comment.CreatedDate ?? DateTimeUtility.EpochTime,
                                        ModifiedDate = comment.ModifiedDate ?? DateTimeUtility.EpochTime,
                                        Status = comment.Status,
                                        Context = comment.Context == null
                                            ? null
                                            : new ContextData
                                            {
                                                Type = comment.Context.Type,
                                                Value = comment.Context.Value
                                            },
                                        Replies = new List<DocumentCommentReply>()
                                    };

                                    // Replies are mapped with the same author and date rules; the
                                    // false flag only changes the log wording.
                                    if (comment.Replies != null && comment.Replies.Count > 0)
                                    {
                                        documentComment.Replies.AddRange(
                                            comment.Replies
                                                   .Select(
                                                       reply =>
                                                       new DocumentCommentReply
                                                       {
                                                           Author = new DocumentCommentUser
                                                           {
                                                               DisplayName =
                                                                   reply.Author.DisplayName,
                                                               EmailAddress =
                                                                   GetEmailFromDisplayName(
                                                                                           reply
                                                                                               .Author,
                                                                                           false,
                                                                                           savedDocument)
                                                           },
                                                           ReplyId = reply.ReplyId,
                                                           Content = reply.Content,
                                                           CreatedDate =
                                                               reply.CreatedDate ??
                                                               DateTimeUtility.EpochTime,
                                                           ModifiedDate =
                                                               reply.ModifiedDate ??
                                                               DateTimeUtility.EpochTime,
                                                           Verb = reply.Verb
                                                       }));
                                    }

                                    comments.Add(documentComment);
                                }
                            }
                            catch (Exception comex)
                            {
                                _logger.Warn(comex, "Error processing some commments: " + comex.Message);
                                continue;
                            }
                        }
                    }
                }
                else
                {
                    commentClient.PageToken = null;
                }
            } while (!string.IsNullOrEmpty(commentClient.PageToken));
        }
        catch (Exception ex)
        {
            _logger.Warn(ex, "Error processing comments, skipping. " + ex.Message);
        }

        return comments;
    }

    /// <summary>
    /// Resolves an author to an email in this order: a valid address on the user, exactly one ACL
    /// entry with the same display name, _sourceUserCache, then _sourceUsers; otherwise null.
    /// Example: two ACL entries named "A B" give no ACL match, so the lookup moves on to the
    /// caches.
    /// </summary>
    private string GetEmailFromDisplayName(User googleUser, bool isComment, InternalDocument savedDocument)
    {
        var commentCommentType = isComment ? "Comment" : "Reply";

        // Without a display name there is nothing to match on.
        if (googleUser == null || string.IsNullOrEmpty(googleUser.DisplayName))
        {
            _logger.Debug($"Skipping {commentCommentType}, it had no displayName");

            return null;
        }

        if (googleUser.EmailAddress.IsValidEmail())
        {
            return googleUser.EmailAddress;
        }

        // First search for the users full display name with an ACL.

        if (savedDocument.AclList != null && savedDocument.AclList.Count > 0)
        {
            // Display names must match exactly; the string comparison is case-sensitive.
            var candidates =
                savedDocument.AclList.Where(e => e.UserDisplayName == googleUser.DisplayName);

            var candidatesCount = candidates == null ? 0 : candidates.Count();

            if (candidatesCount > 1)
            {
                _logger.Debug($"THere were {candidatesCount} candidates for {googleUser.DisplayName} - returning none.");
            }

            if (candidatesCount == 1)
            {
                return candidates.FirstOrDefault()?.User;
            }
        }

        if (_sourceUserCache != null && !string.IsNullOrEmpty(googleUser.DisplayName)
                                     && _sourceUserCache.ContainsKey(googleUser.DisplayName))
        {
            var nameFromCache = _sourceUserCache[googleUser.DisplayName];

            _logger.Debug(
                         $"Replaced displayName \"{nameFromCache}\" instead of \"{googleUser.DisplayName}\" by searching cached user locating in domain.");

            return nameFromCache;
        }

        if (_sourceUsers != null && !string.IsNullOrEmpty(googleUser.DisplayName)
                                 && _sourceUsers.ContainsKey(googleUser.DisplayName))
        {
            var nameFromUserList = _sourceUsers[googleUser.DisplayName];

            _logger.Debug(
                         $"Replaced displayName \"{nameFromUserList}\" instead of \"{googleUser.DisplayName}\" by searching source user list for users in document source.");

            return nameFromUserList;
        }

        return null;
    }

    /// <summary>
    /// Given a Google API file, add the document
    /// </summary>
    /// <param name="item">Drive item</param>
    /// <param name="ProcessFolders">Whether the item is a folder</param>
    private bool? AddDocumentsRecursive(File item, bool ProcessFolders)
    {
        //Fix for Crash on Shortcut to Google Map Doc.
        if (!string.IsNullOrEmpty(item.MimeType) && MimeTypes.UnmigratableGoogleMimeTypes.Contains(item.MimeType))
        {
            _logger.Warn("Skipping unmigratable Google Doc Type: " + item.MimeType + " - " + item.Title + ".");

            return false;
        }

        // When the target cannot take '/', the title is rewritten on the item itself, so every
        // later use of item.Title sees '-'.
        if (_configuration.DocumentForwardSlashNotSupported())
        {
            item.Title = string.IsNullOrEmpty(item.Title) ? item.Title : item.Title.Replace('/', '-');
        }

        // Export key per item and user: item "x1" for user "u" gives "x1<->u". Filters, history,
        // item results and the monitor all use it.
        var exportName = item.Id + "<->" + _userId;

        // Title and date rules run before the duplicate check, so a filtered item is never added
        // to _processedIds.
        var documentToFilter = DocumentFilter.GetDocumentToFilter(
                                                                  exportName,
                                                                  _user.ImportName,
                                                                  ProcessFolders,
                                                                  item.Title,
                                                                  item.CreatedDate,
                                                                  item.ModifiedDate);
        var passesDocumentFilter =
            DocumentFilter.CheckDocumentRules(_configuration, documentToFilter);

        if (!passesDocumentFilter)
        {
            return false;
        }

        var hash = FileHashExtensions.ComputeFingerprint(item);
        bool forceRemigration = false;
        // Three outcomes: null forces remigration of the document, false skips the item, true goes
        // on normally.
        var checkProcessedIds = CheckProcessedIds(item, exportName, ProcessFolders, hash);

        if (!checkProcessedIds.HasValue)
        {
            forceRemigration = true;
        }
        else if (!checkProcessedIds.Value)
        {
            return false;
        }

        var itemResult = GetItemResultExport(_configuration, exportName, _userId, MessageType.Document);

        itemResult.Details = string.Format("Processing {0}: {1} - {2}",
                                           ProcessFolders ? "Folder" : "File", item.Title ?? "No title",
                                           item.Id);

        try
        {
            _logger.Debug(
                         "Processing {0} with title [{1}] and id [{2}].",
                         ProcessFolders ? "folder" : "file",
                         item.Title,
                         item.Id);

            // Object initializers assign in order, so Title is read before
            // CreateFileNameFromOriginalFileName can replace an empty item.Title with "Untitled".
            var document = new InternalDocument(_configuration, _userId)
            {
                Id = exportName,
                OriginalLocation = item.Id,
                OriginalUriLocation = $"https://drive.google.com/drive/folders/{item.Id}",
                Hash = hash,
                Description = item.Description ?? string.Empty,
                IsFolder = ProcessFolders,
                Title = item.Title,
                FileBytes = new byte[] { },
                MimeType = item.MimeType,
                LastModified = item.ModifiedDate ?? DateTimeUtility.EpochTime,
                Created = item.CreatedDate ?? DateTimeUtility.EpochTime,
                IsStarred = item.Labels.Starred ?? false,
                WritersCanInvite = item.WritersCanShare ?? false,
                IsGoogleDocument = true,
                IsRestricted = item.Labels.Restricted ?? false,
                ForceRemigration = forceRemigration,
                FileName = ProcessFolders ? item.Title : CreateFileNameFromOriginalFileName(item),
                FileSize = item.FileSize ?? 0L,
                IsTeamDriveItem = IsTeamDriveExport,
                SourceContentHash = item.Md5Checksum ?? String.Empty
            };

            document.Extension = StringUtil.GetExtensionSafe(document.FileName);

            string reportingSourceFileOwner = null;

            // Owner and ACLs are read for every file, and for folders only when all drive items
            // are migrated. Other folders get the acting account as sole owner in the else branch
            // below.
            if (_configuration.GoogleMigrateAllDriveItems || !ProcessFolders)
            {
                reportingSourceFileOwner = GetSimpleFrom(item);

                List<AclItem> foundAcls = null;
                List<string> unknownPermissionIds = new List<string>();

                // ACLs are fetched up front as the acting account when the owner could not be read
                // from the item, and for every team drive item. GetFileAcl can fill in the owner
                // and the unknown permission ids through ref.
                if (string.IsNullOrEmpty(reportingSourceFileOwner) || IsTeamDriveExport)
                {
                    _logger.Debug(
                                 "Couldn't get owner email address for fileId {0} retrying to get folder owner for {1} - {2}",
                                 item.Title,
                                 item.Id,
                                 UserName);

                    foundAcls = _googleFileAclReader.GetFileAcl(
                                                                _googleServiceFactory.Drive(UserName, true),
                                                                item.Id,
                                                                ref reportingSourceFileOwner,
                                                                ref unknownPermissionIds,
                                                                IsTeamDriveExport);
                }

                document.UnknownPermissionIds = unknownPermissionIds;

                // Team drive items keep their ACLs unless configuration says to ignore them. An
                // "owner" role for UserName makes the acting account the owner. foundAcls was set
                // above, because team drive exports always take that branch.
                if (IsTeamDriveExport)
                {
                    if (_configuration.GoogleIgnoreSharedDriveFileAcls)
                    {
                        var itemType = ProcessFolders ? "Folder" : "File";
                        _logger.Debug(
                            $"Ignoring item {itemType} {item.Title} {item.Id} ACLs, allocating all permissions to {UserName}.");
                    }
                    else
                    {
                        document.AclList = foundAcls;
                    }

                    var teamDriverPermissions =
                        foundAcls.FirstOrDefault(FilterUser);

                    if (teamDriverPermissions != null && "owner".Equals(teamDriverPermissions.Role))
                    {
                        reportingSourceFileOwner = UserName;

                        ProcessOwnerDetails(document, null, reportingSourceFileOwner);
                    }
                }
                else if (!string.IsNullOrEmpty(reportingSourceFileOwner))
                {
                    _logger.Debug("Getting ACL for {0} - {1} owned by {2}.", reportingSourceFileOwner, item.Title, item.Id);

                    ProcessOwnerDetails(document, item, reportingSourceFileOwner);

                    // It's owned in the domain but not by our export user

                    if (document.IsOwnDocument || !document.IsOwnDomain
                                               || lockedOutAccounts.ContainsKey(reportingSourceFileOwner.ToLowerInvariant()) || !ownDomainUserExpiredExports.ContainsKey(reportingSourceFileOwner.ToLowerInvariant()))
                    {
                        if (document.IsOwnDocument)
                        {
                            _logger.Debug(
                                         "File owner {0} - {1} owned by [{2}], file belongs to export user - using files export ACLs.",
                                         UserName,
                                         item.Title,
                                         item.Id);
                        }
                        else
                        {
                            _logger.Warn(
                                         $"File {item.Title} owned by [{item.Id}], {reportingSourceFileOwner} no longer has an account.");

                            _logger.Debug(
                                          $"  ownDomainUserExpiredExports.ContainsKey({reportingSourceFileOwner}) = {ownDomainUserExpiredExports.ContainsKey(reportingSourceFileOwner.ToLowerInvariant())}");
                            _logger.Debug(
                                          $"  lockedOutAccounts.ContainsKey({reportingSourceFileOwner}) = {lockedOutAccounts.ContainsKey(reportingSourceFileOwner.ToLowerInvariant())}");

                            _logger.Debug(
                                          $"  document.IsOwnDomain {item.Title} {item.Id} = {!document.IsOwnDomain}");
                        }

                        // ACLs already fetched above are reused when present.
                        if (foundAcls == null)
                        {
                            foundAcls = GetForUserAcl(item, ref reportingSourceFileOwner, IsTeamDriveExport);
                        }

                        document.AclList.AddRange(foundAcls);
                    }
                    else
                    {
                        try
                        {
                            document.AclList.AddRange(

                                                      _googleFileAclReader.GetFileAcl(
                                                                                      _googleServiceFactory.Drive(
                                                                                                                  reportingSourceFileOwner,
                                                                                                                  true),
                                                                                      item.Id,
                                                                                      ref reportingSourceFileOwner,
                                                                                      IsTeamDriveExport));
                        }
                        catch (GoogleApiException gex)
                        {
                            // Acting as the owner refused with 401 or 403: folders fall back to
                            // the acting account's ACLs. Files throw, and the outer catch records
                            // them as failed. Other API errors are rethrown to the same catch.
                            if (gex.HttpStatusCode == HttpStatusCode.Unauthorized ||
                                gex.HttpStatusCode == HttpStatusCode.Forbidden)
                            {
                                if (ProcessFolders)
                                {
                                    _logger.Warn("{0} is possibly suspended or deleted. Using File {1}-{2} owner {3} instead. View Report if ACLs are empty for this file.", reportingSourceFileOwner, item.Title, item.Id, UserName);

                                    document.AclList.AddRange(
                                                              GetForUserAcl(
                                                                            item,
                                                                            ref reportingSourceFileOwner,
                                                                            IsTeamDriveExport));
                                }
                                else
                                {
                                    throw new Exception(
                                        "Error retrieving permissions, insufficient permissions " +
                                        gex.Message);
                                }
                            }
                            else
                            {
                                throw;
                            }
                        }
                    }
                }
                else
                {
                    _logger.Debug(
                                 "File {0} [{1}] may have Orphaned Organisers/Owners - using file owner {2} (currently not a user).",
                                 item.Title,
                                 item.Id,
                                 UserName);

                    // Owner unknown: the acting account becomes owner, with a single user-scoped
                    // owner entry.
                    reportingSourceFileOwner = UserName;

                    document.AclList.Add(
                                         new AclItem
                                         {
                                             Role = "owner",
                                             Scope = "user",
                                             User = UserName
                                         });
                }

                // When only listed users may be migrated, an owner missing from the user list
                // makes a file be skipped and a folder be taken over by the acting account.
                if (_configuration.GoogleMigrateItemsFromListedUsers && !IsTeamDriveExport && _configuration.LocateUserFromExportName(reportingSourceFileOwner) == null)
                {
                    _logger.Debug($"Reporting File Owner {reportingSourceFileOwner} is NOT in user list. - Not replacing file owner {item.Id}.");

                    if (ProcessFolders)
                    {
                        // replace the owner with the export user instead.
                        document.IsOwnDomain = true;
                        document.IsOwnDocument = true;
                        document.OwnerEmail = UserName;

                        // keepRecords collects user-scoped entries for people not in the user
                        // list; the Except below removes them from AclList.
                        var keepRecords = new List<AclItem>();

                        foreach (var aclItem in document.AclList)
                        {
                            if (aclItem.Scope == "user" &&
                                _configuration.LocateUserFromExportName(aclItem.User) == null)
                            {
                                keepRecords.Add(aclItem);
                            }
                        }

                        document.AclList =
                            document.AclList.Except(keepRecords).ToList();
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else
            {
                reportingSourceFileOwner = UserName;

                document.AclList.Add(
                                     new AclItem
                                     {
                                         Role = "owner",
                                         Scope = "user",
                                         User = UserName
                                     });
            }

            // Items the acting account does not own are kept only for GoogleSaaS with all drive
            // items enabled. Otherwise folders are taken over with an empty ACL and files are
            // skipped.
            if (!document.IsOwnDocument)
            {
                if (!_configuration.GoogleMigrateAllDriveItems || _configuration.MigrationPlatformImport != MigrationPlatformImport.GoogleSaaS)
                {
                    if (ProcessFolders)
                    {
                        // replace the owner with the export user instead.
                        document.IsOwnDomain = true;
                        document.IsOwnDocument = true;
                        document.OwnerEmail = UserName;
                        document.AclList = new List<AclItem>();
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            itemResult.Details = string.Format(
                                               "Processing {0}: {1} - {2}",
                                               ProcessFolders ? "Folder" : "File",
                                               item.Title,
                                               reportingSourceFileOwner);

            // Owner outside the known domains: folders are taken over with ACLs cut down to domain
            // members, and files are skipped.
            if (!document.IsOwnDomain)
            {
                if (ProcessFolders)
                {
                    // replace the owner with the export user instead.
                    document.IsOwnDomain = true;
                    document.IsOwnDocument = true;
                    document.OwnerEmail = UserName;
                    RemoveNonOwnDomainMembersFromAcls(document);
                    _logger.Debug("Removing non owned users from ACL, as the owner is no longer part of our migration list " + item.Title + " [" + item.Id + "].");
                }
                else
                {
                    _logger.Debug("Skipping document not owned by a user in this domain as it is not a folder " + item.Title + " [" + item.Id + "].");

                    return false;
                }
            }

            // Folder names come from the shortest known parent path, or from an empty path when
            // none is known.
            ExtractBreadCrumb(item, out var breadCrumbFolderId, out var breadCrumbPath);

            document.FolderNames = InternalDocument.SetFolderNames(_configuration,
                                                                   new List<string> { breadCrumbPath ?? string.Empty }, _user);

            // Shared drive imports get one parent: the breadcrumb folder, or "root". Other imports
            // keep every parent, with the real or custom root mapped to "root".
            if (_user.ObjectType == UserType.SharedDrive)
            {
                _logger.Debug("Processing a directory - adding root folder for {0} - {1}.", item.Title, breadCrumbFolderId ?? "root");

                document.ParentFolders.Add(breadCrumbFolderId ?? "root");
            }
            else
            {
                foreach (var parentReference in item.Parents)
                {
                    if (parentReference.IsRoot == true ||
                        (_useCustomRoot && parentReference.Id.Equals(_rootFolder)))
                    {
                        // this has special meaning

                        _logger.Debug("Adding parentID for " + item.Title + " - root.");

                        document.ParentFolders.Add("root");

                        continue;
                    }

                    _logger.Debug($"Adding parentID for {item.Title} - {parentReference.Id}");

                    document.ParentFolders.Add(parentReference.Id);
                }
            }

            // Parent ids are scoped by user id, plus the export name when multiple sources are
            // allowed; for example "u<->drive1".
            var parentFolderId = _userId;

            if (_configuration.IsMultipleSourceAllowed)
            {
                parentFolderId =
                    $"{parentFolderId}<->{_user.ExportName}";
            }

            InternalDocument.SetParentFolderIds(_configuration, document.ParentFolders, parentFolderId);

            //Copy Comment
            document.Comments = ProcessFolders
                                    ? new List<DocumentComment>()
                                    : CopyDriveComments(
                                                        document,
                                                        _googleServiceFactory.Drive(UserName, true));

            _logger.Debug($"saving document {document}.");

            // GoogleSaaS hands the document to the base SaveDocument through the _document field;
            // other platforms save the document directly.
            if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleSaaS)
            {
                _document = document;
                SaveDocument();
            }
            else
            {
                document.Save();
            }

            // Reached only after a successful save.
            itemResult.Code = 200;
            itemResult.Reason = "OK";
            itemResult.Save(true);

            this._userStatistics.DocumentExportSuccess++;

            if (this._monitor != null)
            {
                // Lets the monitor check the saved item by its export key.
                _monitor.CheckImport(exportName, 0, this._userStatistics, MessageType.Document);
            }
        }
        catch (Exception ex)
        {
            // The failure is counted and recorded for files and folders alike. Only folders
            // propagate it, which stops FixOrphandedFolders.
            this._userStatistics.DocumentExportFailure++;

            SaveItemError(itemResult, _userId, exportName, MessageType.Document, ex);

            if (ProcessFolders)
            {
                throw;
            }
        }

        return true;
    }

    /// <summary>
    /// Picks, among the item's parents whose paths are in _folderPaths (ignoring the literal
    /// "root"), the one with the fewest '/'-separated segments. Example: parents with paths "A/B/C"
    /// and "A/D" give "A/D" and its id. With no known parent both outputs stay null. If two parents
    /// share a path, the later id is kept.
    /// </summary>
    private void ExtractBreadCrumb(File item, out string folderId, out string folderPath)
    {
        folderId = null;
        folderPath = null;

        var pathsToIds = new Dictionary<string, string>();

        if (item.Parents != null)
        {
            foreach (var parentReference in item.Parents)
            {
                if (_folderPaths.ContainsKey(parentReference.Id) && parentReference.Id != "root")
                {
                    pathsToIds[_folderPaths[parentReference.Id]] = parentReference.Id;
                }
            }
        }

        if (pathsToIds.Count > 0)
        {
            var shortestPath = pathsToIds.OrderBy(e => e.Key.Split('/').Length).ToList()[0];
            folderPath = shortestPath.Key;
            folderId = shortestPath.Value;
        }
    }

    /// <summary>
    /// Reads ACLs as the acting account through a new Drive service; GetFileAcl can update the
    /// owner through the ref argument.
    /// </summary>
    private List<AclItem> GetForUserAcl(File item, ref string reportingSourceFileOwner, bool includeTeamDriveItems)
    {
        _logger.Debug("Getting ACLs as {0} for {1} - {2}.", UserName, item.Title, item.Id);

        return _googleFileAclReader.GetFileAcl(_googleServiceFactory.Drive(UserName, true), item.Id, ref reportingSourceFileOwner, includeTeamDriveItems);
    }

    /// <summary>
    /// Sets the owner, whether the owner's domain is in _userEmailIdList, and whether the acting
    /// account owns the item. With an item, ownership is the first owner's authenticated flag;
    /// without one, it is a case-insensitive comparison of the owner with UserName.
    /// </summary>
    private void ProcessOwnerDetails(InternalDocument document, File item, string reportingSourceFileOwner)
    {
        document.OwnerEmail = reportingSourceFileOwner;
        document.IsOwnDomain = _userEmailIdList.Contains(reportingSourceFileOwner.GetEmailDomainPart());
        // Either the export users email/userId or the export user is the FileUserId
        document.IsOwnDocument = item != null
                                     ? item.Owners[0].IsAuthenticatedUser ?? false
                                     : reportingSourceFileOwner.Equals(
                                                                       UserName,
                                                                       StringComparison.OrdinalIgnoreCase);

        _logger.Debug(
                     "File with id [{0}] owned by [{1}] : Owning Domain = {2}, Export User is owner = {3}",
                     document.Id,
                     reportingSourceFileOwner,
                     document.IsOwnDomain,
                     document.IsOwnDocument);
    }

    /// <summary>
    /// Builds the export file name. When OriginalFilename is set and differs from Title, the
    /// cleaned title is used, with a MIME-derived extension added if the title has none or an
    /// unrecognised one. An empty title becomes "Untitled" on the item itself. If that fails, or
    /// the two names match, a non-blank OriginalFilename is returned. Without OriginalFilename,
    /// known Google types get their GoogleMimeTypeExtensions suffix added to the title.
    /// </summary>
    private string CreateFileNameFromOriginalFileName(File googleFile)
    {
        if (!string.IsNullOrWhiteSpace(googleFile.OriginalFilename) &&
            !googleFile.OriginalFilename.Equals(googleFile.Title))
        {
            try
            {
                if (string.IsNullOrEmpty(googleFile.Title))
                {
                    googleFile.Title = "Untitled";
                }

                // Trailing dots are trimmed before the extension is checked.
                var cleanFileName = StringUtil.CleanFileName(googleFile.Title).TrimEnd('.');

                var ext = StringUtil.GetExtensionDirect(cleanFileName);
                if (string.IsNullOrEmpty(ext))
                {
                    return GetFileNameWithExtension(googleFile, cleanFileName);
                }

                return StringUtil.IsWellKnownExtension(ext) ? cleanFileName : GetFileNameWithExtension(googleFile, cleanFileName);
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Could not create a valid name for file, using original name " + googleFile.Title);
            }
        }

        if (string.IsNullOrWhiteSpace(googleFile.OriginalFilename))
        {
            if (!GoogleMimeTypeExtensions.ContainsKey(googleFile.MimeType))
            {
                return googleFile.Title;
            }

            return googleFile.Title + GoogleMimeTypeExtensions[googleFile.MimeType];
        }

        return googleFile.OriginalFilename ?? string.Empty;
    }

    /// <summary>
    /// KnownGoogleMimeTypes maps a Google type to the MIME type whose extension is used; unknown
    /// types are passed on as given.
    /// </summary>
    private static string GetFileNameWithExtension(File googleFile, string cleanFileName)
    {
        var googleDocType = KnownGoogleMimeTypes.ContainsKey(googleFile.MimeType)
                                ? KnownGoogleMimeTypes[googleFile.MimeType]
                                : googleFile.MimeType;

        return cleanFileName + StringUtil.GetExtensionFromMimeType(googleDocType);
    }

    /// <summary>
    /// Keeps entries with no user, and entries whose user's email domain is in _userEmailIdList.
    /// </summary>
    private void RemoveNonOwnDomainMembersFromAcls(InternalDocument savedDocument)
    {
        savedDocument.AclList = savedDocument.AclList
                                             .Where(
                                                    e => e.User == null
                                                         || _userEmailIdList.Contains(
                                                                                 e.User
                                                                                     .GetEmailDomainPart()))
                                             .ToList();
    }

    /// <summary>
    /// Checks run in order. A repeated export key is skipped, even if its content changed. Files
    /// over the force-remigration size return null. Files with history return null when
    /// FileUtils.ForceRemigration accepts the changed hash; otherwise they return false after an
    /// already-migrated result is saved. Folders never consult history.
    /// </summary>
    private bool? CheckProcessedIds(File item, string exportName, bool isFolder, string hash)
    {
        //Loops bug fixing
        if (!_processedIds.Add(exportName))
        {
            _logger.Debug("Skipping document item " + item.Title + " [" + exportName + "], found a reciprocal loop (search _processedIds). ");

            return false;
        }

        var fileSize = item.FileSize ?? 0L;

        if (!isFolder)
        {
            // A true result returns null, which the caller turns into ForceRemigration on the
            // document.
            if (FileUtils.ForceRemigrationOverSize(_configuration, exportName, fileSize))
            {
                _logger.Debug($"Skipping ForceRemigration for {exportName} as it's file is too large {fileSize} considering phrasing migration.");

                return null;
            }
        }

        // don't bother if the file has been already migrated. If it hash changed remigrate.

        if (!isFolder && MigrationHistoryManager.HadHistoryResult(_configuration, _userId, exportName, out var previousHash))
        {
            if (FileUtils.ForceRemigration(_configuration, exportName, previousHash, hash, fileSize))
            {
                _logger.Debug($"Is not already migrated {exportName} because hash [ {hash} ] is different to previous hash [ {previousHash} ]");

                return null;
            }

            _logger.Debug($"Already successfully migrated {exportName}. Skipping.");

            ItemResult.SaveAlreadyMigratedResult(_configuration, this._userStatistics, exportName, _userId, MessageType.Document, true, true, "FileDriveID");

            return false;
        }

        return true;
    }

    /// <summary>
    /// Runs a ready InternalDocument through the base class. Returns false only when an exception
    /// occurs. When ProcessInternalDocument returns false, nothing is saved or counted, but true is
    /// still returned.
    /// </summary>
    public bool ExportInternalDocument(InternalDocument document)
    {
        try
        {
            var itemResult = GetItemResultExport(this._configuration, document.Id, this._userId, MessageType.Document);

            if (base.ProcessInternalDocument(_userStatistics, document, _user))
            {
                itemResult.Save(true);
                _userStatistics.DocumentExportSuccess++;
            }
        }
        catch
        {
            _userStatistics.DocumentExportFailure++;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Monitor callback: fetches only md5Checksum and fileSize for the source id. A missing size
    /// becomes 0 and a missing checksum stays null.
    /// </summary>
    public FileHashRefresh RefreshSourceFileHash(string sourceFileId)
    {
        var request = this._userDriveService.Files.Get(sourceFileId);
        request.Fields = "md5Checksum,fileSize";
        var item = request.ExecuteWithRetry(_configuration);

        return new FileHashRefresh { FileSize = item.FileSize ?? 0, Hash = item.Md5Checksum };
    }

    #endregion internal Methods

    #region Private Methods

    /// <summary>
    /// Ordinal comparison of a parent id with the resolved My Drive root id.
    /// </summary>
    private bool DoesParentMatch(ParentReference item) => _myDriveRootFolder.Equals(item.Id);

    private bool FilterUser(AclItem item)
    {
         // Case-sensitive match of an ACL user against the acting account, used to find that
         // account's team drive role.
         return UserName.Equals(item.User);
    }

    #endregion Private Methods
}
