/*
 * Imports items into Box for one migrated user and records each item's outcome. SetUp must run
 * first: it opens statistics and database access, builds maps of Box user logins and lowercased
 * group names to ids, resolves or creates the target Box user, and snapshots the user's existing
 * folder tree. MigrateDocument ensures a folder item's path exists, creating folders segment by
 * segment under a lock, then adds collaborations from its ACL. UploadFile posts file content into
 * an already cached parent folder. Every success, skip or failure is reported through
 * ItemResultsHelper.ProcessResults with an HTTP-style status code.
 */
using mireza.Common;
using mireza.Migration.Core;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Collections.Specialized;

namespace mireza.Migration.Box
{
    internal sealed class BoxDocumentMigrationService : BoxServiceBase
    {
        private static readonly Logger _log = LogManager.GetLogger(SourceMetadata.Application);

        //Internal DB
        private IDbAccess _dbAccess;

        /// <summary>
        /// Created in SetUp, so UploadFile and MigrateDocument depend on SetUp having run before
        /// them.
        /// </summary>
        private DriveLockProvider _folderLock;
        private UserStatistics _userStatistics;
        /// <summary>
        /// Folder paths copied once from _treeFolderPaths at the end of SetUp. GetDocumentPath
        /// tests against this set, and folders later created by GetItem are not added to it.
        /// </summary>
        private HashSet<string> _existingFolders = new HashSet<string>();
        /// <summary>
        /// Maps a Box login to its user id. SetUp replaces this empty map when a user list is
        /// returned.
        /// </summary>
        private Dictionary<string, string> _userDictionary = new Dictionary<string, string>();
        /// <summary>
        /// Maps a group name, lowercased in SetUp, to its Box group id.
        /// </summary>
        private Dictionary<string, string> _groupDictionary = new Dictionary<string, string>();
        /// <summary>
        /// Maps a Box item id to the ACL entries recorded for it, so that a child's entry matching
        /// its parent's can be skipped.
        /// </summary>
        private Dictionary<string, List<AclItem>> _rolesAssigned = new Dictionary<string, List<AclItem>>();

        /// <summary>
        /// Passed to CreateUser as the display name of a newly created Box user.
        /// </summary>
        private string _impersonatedEmail;

        /// <summary>
        /// Only stores the identities and builds the request object; the lookups and folder loading
        /// happen later in SetUp.
        /// </summary>
        public BoxDocumentMigrationService(Configuration configuration, string userId, string clientId, string secretKey, string adminEmail, string impersonatedEmail) :
            base(configuration, userId, clientId, secretKey, adminEmail, false)
        {
            _userId = userId;
            _adminEmail = adminEmail;
            _impersonatedEmail = impersonatedEmail;
            _request = new BoxRequest(_configuration, _userId, clientId, secretKey, adminEmail, false);
        }

        /// <summary>
        /// Uploads a document into Box.
        /// </summary>
        /// <param name="item">Document the item to upload in Box</param>
        /// <param name="stream">Stream the stream containing the file to upload</param>
        /// <param name="streamGetter">Delegate to get the source stream</param>
        public void UploadFile(InternalDocument item, Stream stream, GetSourceStreamDelegate streamGetter)
        {
            // Only ExportException is caught and reported; any other exception propagates to the
            // caller.
            try
            {
                // The lock is disposed when the using block ends, so it covers the path checks,
                // the upload and the result reporting.
                using (var driveLock = _folderLock.AquireLock(item, null, _configuration.MigrationPlatform, null)) //Distributed lock when same folder/subfolder is being created.
                {
                    var skipParentFolders = false;

                    // For a file this is its parent folder path, not the path of the file itself.
                    var documentPathFixed = GetDocumentPath(item, ref skipParentFolders);
                    var fileFolderName = item.FileName;

                    // A skip is reported as 201 with the Skipped status and the item's file size,
                    // so it still counts as handled rather than failed.
                    if (skipParentFolders)
                    {
                        ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics,
                            results: new[] { new BatchResult(item.Id, (int)HttpStatusCode.Created, ConstantStatus.Skipped, string.Format(ConstantStatus.ParentMessage, documentPathFixed, item.IsFolder ? ConstantStatus.FolderType : ConstantStatus.FileType), null) },
                            messageType: MessageType.Import,
                            messages: new IImportMessage[] { new ImportMessageBase(item.Id, item.FileSize) },
                            userEmail: _userId);

                        return;
                    }

                    // The upload goes ahead only when the parent path is already cached or is the
                    // root separator. Missing parents are never created here; MigrateDocument
                    // handles that for folder items.
                    if (_treeFolderPaths.ContainsKey(documentPathFixed) || documentPathFixed.Equals(Configuration.Ds))
                    {
                        string parentFolderId = string.Empty;
                        if (documentPathFixed.Equals(Configuration.Ds))
                        {
                            // The root path has no cache entry, so the fixed root folder id is
                            // used as the parent.
                            parentFolderId = ConstantStatus.ZeroFolder;
                        }
                        else
                        {
                            parentFolderId = _treeFolderPaths[documentPathFixed].Id;
                        }

                        var parameters = new FileUpdateBody()
                        {
                            Name = fileFolderName,
                            ContentCreatedAt = CollaborationFormatter.ConvertStringToRFC3999(item.Created),
                            ContentModifiedAt = CollaborationFormatter.ConvertStringToRFC3999(item.LastModified),
                            Parent = new OwnerInfo()
                            {
                                Id = parentFolderId,
                            },
                        };

                        // Ignoring nulls keeps unset properties out of the attributes JSON.
                        var uploadFolderObjectJson = JsonConvert.SerializeObject(parameters, Formatting.None,
                            new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                        string resource = BoxRequestBuilder.GetUploadUri();
                        // The multipart form carries the JSON attributes and a file part named
                        // after the file with its MIME type.
                        var postParameters = new Dictionary<string, object>()
                        {
                            { "attributes", uploadFolderObjectJson },
                            { "file" , new NameValuePair(fileFolderName, item.MimeType) },
                        };

                        // The upload is sent as the resolved Box user, _userBoxId.
                        _request.MultiPartPost(stream, item, resource, postParameters, 0, _userBoxId);

                        ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics,
                          results: new[] { new BatchResult(item.Id, (int)HttpStatusCode.OK, ConstantStatus.OkDescription, null, null) },
                          messageType: MessageType.Import,
                          messages: new IImportMessage[] { new ImportMessageBase(item.Id, item.FileSize) },
                          userEmail: _userId);
                    }
                    else
                    {
                        // A parent that is not in the cache is reported as a 500 with size 0, so
                        // the item's bytes are not counted.
                        _log.Warn(Configuration.Ds + documentPathFixed + ConstantStatus.NotExists);

                        ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics,
                                 results: new[] { new BatchResult(item.Id, (int)HttpStatusCode.InternalServerError, ConstantStatus.InternalServerError, null, null) },
                                 messageType: MessageType.Import,
                                 messages: new IImportMessage[] { new ImportMessageBase(item.Id, 0) },
                                 userEmail: _userId);
                    }
                }
            }
            catch (ExportException boxException)
            {
                _log.Warn(boxException, $"Box Exception importing item: {boxException.Message}");

                // Unlike the other results, no import message is passed here.
                ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics,
                 results: new[] { new BatchResult(item.Id, (int)HttpStatusCode.InternalServerError, boxException.Message, null, null) },
                 messageType: MessageType.Import,
                 userEmail: _userId);
            }
        }

        /// <summary>
        /// Creates or locates the Box folder for an item and applies its permissions; it uploads no
        /// file content.
        /// </summary>
        public void MigrateDocument(InternalDocument item)
        {
            try
            {
                var skipParentFolders = false;
                var documentPathFixed = GetDocumentPath(item, ref skipParentFolders);

                // A path already present in the snapshot, or the bare root, is reported as skipped
                // with size 0.
                if (skipParentFolders || documentPathFixed.Equals(Configuration.Ds))
                {
                    ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics,
                        results: new[] { new BatchResult(item.Id, (int)HttpStatusCode.Created, ConstantStatus.Skipped, string.Format(ConstantStatus.ParentMessage, item.OriginalLocation), null) },
                        messageType: MessageType.Import,
                        messages: new IImportMessage[] { new ImportMessageBase(item.Id, 0) },
                        userEmail: _userId);

                    return;
                }

                // Creates any missing folders along the path and returns the deepest one. Its id
                // is used for the collaborations.
                var boxItem = GetItem(documentPathFixed, item);

                //Create and store permissions
                if (item.AclList != null && item.AclList.Count > 0)
                {
                    // Permissions are applied only when the item's stream type is LocalFile or
                    // Storage.
                    if (item.StreamType == DocumentLocationType.LocalFile || item.StreamType == DocumentLocationType.Storage)
                    {
                        CreatePermissions(item, boxItem);
                    }
                }

                ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics,
                    results: new[] { new BatchResult(item.Id, (int)HttpStatusCode.OK, ConstantStatus.OkDescription, null, null) },
                    messageType: MessageType.Import,
                    messages: new IImportMessage[] { new ImportMessageBase(item.Id, 0) },
                    userEmail: _userId);
            }
            catch (ExportException boxException)
            {
                _log.Warn(boxException, $"DsRetryableHttpCall: 500 err processing {item.Title}. {item.Id} - " +
                                        $"msg: {boxException.Message}");

                ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics,
                 results: new[] { new BatchResult(item.Id, (int)HttpStatusCode.InternalServerError, boxException.Message, null, null) },
                 messageType: MessageType.Import,
                 userEmail: _userId);
            }
        }

        public override void SetUp()
        {
            // The calls in this method must run in order: the user lookups feed _userBoxId, which
            // the folder load and later requests use.
            _userStatistics = StatisticsManager.GetUserStatistics(_configuration, _userId);

            // DS db
            _dbAccess = DbAccessFactory.Create(_configuration, typeof(InternalDocument), _userId, true, false);
            _folderLock = new DriveLockProvider();

            var userEmail = GetUserEmail(_configuration.BoxEmailDomain);
            var userList = GetUsers(1000, null);

            if (userList != null)
            {
                // ToDictionary throws on duplicate keys, so the user list must hold distinct
                // logins.
                _userDictionary = userList.ToDictionary(t => t.Login, t => t.Id);
            }

            var groupList = GetGroups(1000);
            if (groupList != null)
            {
                // Names are lowercased here, so two names differing only in case would collide.
                _groupDictionary = groupList.ToDictionary(t => t.Name.ToLower(), t => t.Id);
            }

            //Check if user email already exists
            if (_userDictionary.ContainsKey(userEmail) && !userEmail.Equals(_adminEmail))
            {
                // The admin's own email never sets _userBoxId here, so the admin case keeps
                // whatever id was already set.
                _userBoxId = _userDictionary[userEmail];
                _log.Debug(ConstantStatus.EmailMatchBoxUser + _userBoxId);
            }

            //Check if user has to be created and if so create.
            if (_configuration.BoxAddUser && string.IsNullOrEmpty(_userBoxId) && !userEmail.Equals(_adminEmail))
            {
                // A user is created only when BoxAddUser is on, no existing login matched, and the
                // email is not the admin's.
                var newUser = CreateUser(userEmail, _impersonatedEmail);
                _userBoxId = newUser.Id;
            }

            // A non-admin user with no Box id stops setup, since uploads and folder creation need
            // an id to act as.
            if (string.IsNullOrEmpty(_userBoxId) && !userEmail.Equals(_adminEmail))
            {
                throw new ExportException(ConstantStatus.UnableToObtainUser);
            }

            //Obtain all folders for the user
            GetAllFilesFolders(ConstantStatus.ZeroFolder, new NameValueCollection(), string.Empty, 1000, null, 0);
            // Takes the snapshot after GetAllFilesFolders has filled _treeFolderPaths from the
            // root folder.
            _existingFolders = new HashSet<string>(_treeFolderPaths.Select(x => x.Key));
        }

        /// <summary>
        /// Creates an active Box account with the standard user role. Space, device-limit,
        /// login-verification and managed-user settings come from configuration.
        /// </summary>
        private BoxUser CreateUser(string email, string name)
        {
            try
            {
                var user = new NewUserBody()
                {
                    Name = name,
                    Role = BoxUser.RoleUser,
                    Login = email,
                    CanSeeManagedUsers = _configuration.BoxCanSeeManagedUsers,
                    Status = BoxUser.StatusActive,
                    SpaceAmount = _configuration.BoxUserSpace,
                    IsExemptFromDeviceLimits = _configuration.BoxIsExemptFromDeviceLimits,
                    IsExemptFromLoginVerification = _configuration.BoxIsExemptFromLoginVerification
                };

                //Convert user object to json
                var userObjectJson = JsonConvert.SerializeObject(user, Formatting.None,
                    new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                var resource = BoxRequestBuilder.GetUserUri();
                // The POST runs through the retry executor under the CreateUser label. Failures
                // are logged and rethrown unchanged.
                var result = _retryExecuter.Execute( () =>
                {
                    return _request.Request(resource, userObjectJson, RequestMethod.Post, _userBoxId);
                }, ConstantStatus.CreateUser);

                return JsonConvert.DeserializeObject<BoxUser>(result);
            }
            catch (ExportException boxException)
            {
                _log.Warn(boxException, $"Exception creating user {boxException.Message}");
                throw;
            }
        }

        /// <summary>
        /// Check if path of document is correct or modify the path without document name according to configuration,
        /// </summary>
        /// <param name="document">Document Object to check.</param>
        /// <param name="dontImport">True if the parent folders does not exists and does not want to create them False otherwise.</param>
        /// <returns>Return path formatted according to configuration.</returns>
        private string GetDocumentPath(InternalDocument document, ref bool dontImport)
        {
            // Builds the item's Box path and sets dontImport when the item or its parent already
            // exists. Example: FolderNames {"/b", "/a"} and Title "x" give "/a" + Ds + "x" for a
            // folder, or "/a" for a file.
            string documentPathFixed = string.Empty;

            if (document.IsFolder)
            {
                // OrderBy sorts the names, so the smallest non-null folder name is chosen. If none
                // exists, string.Join treats the null as empty and the path becomes Ds + Title.
                documentPathFixed = string.Join(Configuration.Ds, new[] { document.FolderNames.OrderBy(elem => elem).FirstOrDefault(x => x != null), document.Title });
            }
            else
            {
                // A file with no non-null folder name gets an empty path, which becomes the root
                // separator below.
                documentPathFixed = document.FolderNames.OrderBy(elem => elem).FirstOrDefault(y => y != null) ?? string.Empty;
            }

            documentPathFixed = documentPathFixed.StartsWith(Configuration.Ds) ? documentPathFixed : $"{Configuration.Ds}{documentPathFixed}";

            //Check if the path already exists
            if (_existingFolders.Contains(documentPathFixed))
            {
                // This matches only the SetUp snapshot, not folders created since.
                dontImport = true;
            }

            //Check if one of the parents already exist and if not joining path check if it has to create it or not by the configuration key
            if (!dontImport && document.StreamType == DocumentLocationType.LocalFile)
            {
                // The parent scan runs only for LocalFile items that have not already been marked,
                // and it stops at the first match.
                foreach (var doc_path in _existingFolders)
                {
                    string pathDocumentPathFixed = string.Empty;

                    // Example: existing "/a/b" splits on '/' into "", "a", "b"; dropping index 0
                    // gives "a" + Ds + "b". With DocumentsTopLevelFolder set, the item's own path
                    // "/top/a" instead drops "" and "top", leaving "a". That candidate does not
                    // depend on doc_path.
                    if (!_configuration.DocumentsTopLevelFolder)
                    {
                        pathDocumentPathFixed = string.Join(Configuration.Ds, doc_path.Split('/').Where((val, idx) => idx > 0));
                    }
                    else
                    {
                        pathDocumentPathFixed = string.Join(Configuration.Ds, documentPathFixed.Split('/').Where((val, idx) => idx > 1));
                    }

                    pathDocumentPathFixed = pathDocumentPathFixed.StartsWith(Configuration.Ds) ? pathDocumentPathFixed : $"{Configuration.Ds}{pathDocumentPathFixed}";

                    //If document does not finish with '/' add the '/'
                    if (!document.IsFolder)
                    {
                        // For files the candidate is completed with the file name, so it matches a
                        // file path in the snapshot rather than a folder path.
                        pathDocumentPathFixed = pathDocumentPathFixed.EndsWith(Configuration.Ds) ? pathDocumentPathFixed + document.FileName : pathDocumentPathFixed + Configuration.Ds + document.FileName;
                    }

                    if (_existingFolders.Contains(pathDocumentPathFixed))
                    {
                        dontImport = true;
                        break;
                    }
                }
            }

            //Check if document is Ds
            if (document.IsFolder)
            {
                // Counting ignores the sort order. Exactly one null folder name, when
                // DocumentsTopLevelFolder is off, empties the path, which then returns as the bare
                // separator. MigrateDocument skips that bare separator.
                if (document.FolderNames.OrderBy(x => x).Where(y => y == null).Count() == 1 && !_configuration.DocumentsTopLevelFolder)
                {
                    documentPathFixed = string.Empty;
                }
                else if (document.FolderNames.OrderBy(x => x).Where(y => y == string.Empty).Count() == 1)
                {
                    // Exactly one empty folder name puts the folder directly under the root, named
                    // by its title.
                    documentPathFixed = document.Title;
                }
            }

            //Add the '/' at the start of the path
            return !documentPathFixed.StartsWith(Configuration.Ds) ? Configuration.Ds + documentPathFixed : documentPathFixed;
        }

        /// <summary>
        /// Walks the path from the root folder id, reusing cached folders and creating missing
        /// ones. Each created folder becomes the parent of the next segment.
        /// </summary>
        private BoxItem GetItem(string path, InternalDocument document)
        {
            // Empty segments are dropped, so leading, trailing or doubled separators add no
            // folders.
            var pathArray = path.Split('/').Where(x => { return !string.IsNullOrEmpty(x); }).ToArray();
            var counter = new BoxItem()
            {
                Id = ConstantStatus.ZeroFolder
            };

            var pathCounter = string.Empty;

            // Create the path
            foreach (var folderPath in pathArray)
            {
                pathCounter += Configuration.Ds + folderPath;
                // The lock is keyed by the cumulative path, so only callers working on the same
                // prefix wait for each other.
                using (var folderLock = _folderLock.AquireLock(new InternalDocument(_configuration, _userId), null, _configuration.MigrationPlatform, pathCounter))
                {
                    if (!_treeFolderPaths.ContainsKey(pathCounter))
                    {
                        counter = CreateFolder(folderPath, counter, document);
                        // The new folder is cached under its full path so later items and
                        // UploadFile can find it.
                        _treeFolderPaths.TryAdd(pathCounter, counter);
                    }
                    else
                    {
                        counter = _treeFolderPaths[pathCounter];
                    }
                }
            }

            // The return value is re-read from the cache for the full path. If that entry is
            // missing, the method throws.
            if (_treeFolderPaths.TryGetValue(pathCounter, out counter))
            {
                _log.Debug($"The path: {pathCounter} exists with id: {counter}.");
                return counter;
            }

            _log.Warn($"The path {pathCounter} does not match with an object on Drive.");
            throw new ExportException($"The path {pathCounter} does not match with an object on Drive.");
        }

        /// <summary>
        /// Posts a folder with the given name under the parent's id and returns the parsed
        /// response.
        /// </summary>
        private BoxItem CreateFolder(string folderName, BoxItem folderParent, InternalDocument document)
        {
            try
            {
                var folder = new BoxFolder2()
                {
                    Name = folderName,
                    Parent = new OwnerInfo()
                    {
                        Id = folderParent.Id
                    }
                };

                var folderObjectJson = JsonConvert.SerializeObject(folder, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                var nameValueCollection = new NameValueCollection();
                // Adds a query parameter to the folder request, taken from the configured
                // constants.
                nameValueCollection.Add(BoxConstantUris.AdditionalParameterProperty, ConstantStatus.EmailProperty);
                var resource = BoxRequestBuilder.GetFolderUri(string.Empty, nameValueCollection, null);

                var result = _retryExecuter.Execute(() =>
                {
                    return _request.Request(resource, folderObjectJson, RequestMethod.Post, _userBoxId);
                }, ConstantStatus.CreatingFolder);

                return JsonConvert.DeserializeObject<BoxFolder>(result);
            }
            catch (ExportException boxException)
            {
                _log.Warn(boxException, $"DsRetryableDynamoCall: 500 error CreateFolder {folderName}. msg: {boxException.Message}");
                // The original exception is logged, and a new ExportException naming the folder is
                // thrown without it.
                throw new ExportException($"Fatal error capturing item location {folderName}.");
            }
        }

        /// <summary>
        /// Adds one Box collaboration per usable ACL entry on the folder. Entries that are
        /// processed without error are recorded under the folder's id for its children.
        /// </summary>
        private void CreatePermissions(InternalDocument document, BoxItem boxIdentifier)
        {
            List<AclItem> aclItems = new List<AclItem>();
            bool alreadyExists = false;
            // The readable folder path used in log messages, joined from the names in the item's
            // path collection.
            var boxPath = string.Join(Configuration.Ds, boxIdentifier.PathCollection.Entries.Select(bqt => bqt.Name));

            foreach (var permission in document.AclList)
            {
                try
                {
                    var user = permission.User;
                    // Domain replacement runs on a local copy, so permission.User keeps its
                    // original value for logging and ToString comparison.
                    DomainReplacer.ReplaceDomainAddreses(ref user, DomainReplacementType.Box, _configuration, null);

                    _log.Debug($"Permission {permission.User} Email: {user}");

                    // Skipped entries are not recorded in aclItems, since continue passes over the
                    // Add.
                    if (SkipPermission(permission, user))
                        continue;

                    // An entry matches the parent's when their ToString values are equal. Such a
                    // match is not re-sent but is still recorded for this folder.
                    if (_rolesAssigned.ContainsKey(boxIdentifier.Parent.Id) && _rolesAssigned[boxIdentifier.Parent.Id].Exists(x => x.ToString() == permission.ToString()))
                    {
                        _log.Debug($"Skip permission {boxPath} inherit from {boxIdentifier.Parent.Id} {BoxCollaborationRoles.GetCollaborationRole(permission.Role)} for {user}");
                        alreadyExists = true;
                    }

                    if (!alreadyExists)
                    {
                        var accessibleBy = new CollaborationTarget();
                        var contactMember = false;

                        // Reader scope targets a single user by login, without checking whether
                        // that login exists in Box.
                        if (ConstantStatus.Reader.Equals(permission.Scope))
                        {
                            accessibleBy.Login = user;
                            accessibleBy.Type = BoxType.user;
                            contactMember = true;
                        }
                        else if (ConstantStatus.Group.Equals(permission.Scope))
                        {
                            // Group scope needs the name in _groupDictionary. The lookup uses the
                            // replaced value as-is, while the keys were lowercased in SetUp.
                            if (_groupDictionary.ContainsKey(user))
                            {
                                contactMember = true;
                                accessibleBy.Id = _groupDictionary[user];
                                accessibleBy.Type = BoxType.group;
                            }
                        }

                        //Independently of the migration of groups the machine must try to assign it.
                        if (user.Equals(ConstantStatus.AuthenticatedUsers, StringComparison.OrdinalIgnoreCase) && _groupDictionary.ContainsKey(user))
                        {
                            // The authenticated-users name is mapped to its group whatever the
                            // entry's scope, as long as the group exists.
                            contactMember = true;
                            accessibleBy.Id = _groupDictionary[user];
                            accessibleBy.Type = BoxType.group;
                        }

                        // With no resolvable target, nothing is posted, but the entry is still
                        // recorded below.
                        if (contactMember)
                        {
                            var collaborationItem = new CollaborationBody()
                            {
                                Item = new OwnerInfo()
                                {
                                    Id = boxIdentifier.Id,
                                    Type = BoxType.folder
                                },
                                AccessibleBy = accessibleBy,
                                Role = BoxCollaborationRoles.GetCollaborationRole(permission.Role),
                                Status = ConstantStatus.Active
                            };

                            var collaborationObject = JsonConvert.SerializeObject(collaborationItem, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                            var addPermissionResource = BoxRequestBuilder.GetCollaborationUri(false);
                            // The collaboration response is parsed and discarded; only a failure,
                            // raised as ExportException, affects the flow.
                            JsonConvert.DeserializeObject<BoxFolder>(_retryExecuter.Execute(() =>
                            {
                                return _request.Request(addPermissionResource, collaborationObject, RequestMethod.Post, _userBoxId);
                            }, ConstantStatus.CreatingCollaboration));

                            _log.Debug($"Document {boxPath}{Configuration.Ds}{boxIdentifier.Name} assigned to {boxIdentifier.Id} {BoxCollaborationRoles.GetCollaborationRole(permission.Role)} for {user}");
                        }
                        else
                        {
                            _log.Debug($"Skip permission not internal Accessible for {user} {permission.Role} on {boxPath}{Configuration.Ds}{boxIdentifier.Name}");
                        }
                    }

                    //Reset alread exists
                    alreadyExists = false;
                    // Reset per entry so a parent match does not carry over to the next ACL entry.
                    aclItems.Add(permission);
                }
                catch (ExportException boxException)
                {
                    // A failure affects only this entry: it is logged, not recorded, and the loop
                    // continues.
                    _log.Warn(boxException, $"Exception adding permissions {boxException.Message}");
                }
            }

            if (aclItems.Count() > 0)
            {
                // Recorded under this folder's id so that CreatePermissions for its children can
                // skip matching entries.
                _rolesAssigned.Add(boxIdentifier.Id, aclItems);
            }
        }

        /// <summary>
        /// Returns true when an entry's target cannot be used in Box. For example, a Reader target
        /// that fails the email check is skipped, while the authenticated-users name is never
        /// skipped.
        /// </summary>
        private bool SkipPermission(AclItem permission, string destinationEmail)
        {
            if (destinationEmail.Equals(ConstantStatus.AuthenticatedUsers, StringComparison.OrdinalIgnoreCase))
                return false;

            if (ConstantStatus.Reader.Equals(permission.Scope) && !StringUtil.IsValidEmail(destinationEmail))
            {
                _log.Warn($"Skipping permission '{permission}' with email pattern: {destinationEmail}");
                return true;
            }

            // A Group-scope name that passes the NT account check is skipped, because such names
            // do not match Box group names.
            if (ConstantStatus.Group.Equals(permission.Scope) && StringUtil.IsValidNTAccount(destinationEmail))
            {
                _log.Warn($"Skipping permission '{permission}' with NT account: {destinationEmail}");
                return true;
            }

            return false;
        }
    }
}
