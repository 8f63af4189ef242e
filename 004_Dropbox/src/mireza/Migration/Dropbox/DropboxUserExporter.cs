using Dropbox.Api.Files;
using Newtonsoft.Json;
using NLog;
using Polly;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using mireza.Migration.Core;
using mireza.Common;
using mireza.Migration.Dropbox.Models.V2;
using mireza.Migration.Dropbox.Models;

namespace mireza.Migration.Dropbox
{
    /// <summary>
    /// Used on document migration from Dropbox to SharePoint where it migrated from Dropbox to local directory and then upload to SharePoint
    /// </summary>
    public class DropboxUserExporter : UserExporterBase
    {
        static DropboxUserExporter()
        {
            _logger = LogManager.GetLogger("mireza.Migration.Dropbox.DropboxUserExporter");
        }

        private DropboxServiceReader _serviceReader;

        private ProcessDropboxItemDelegate _processSingleDropboxItemDelegate;
        private ProcessDropboxFolderDelegate _processDropboxFolderDelegate;
        private UserStatistics _userStatistics;

        /// <summary>
        /// Holds the mapping of all tenant account ids to its email accounts
        /// </summary>
        private Dictionary<string, string> _memberEmails = new Dictionary<string, string>();
        /// <summary>
        /// Holds the shared folders ids that have external members
        /// </summary>
        private HashSet<string> _externalMembersFolderIds = new HashSet<string>();

        private Dictionary<string, DropboxListFolder.ListFolderEntry> _listFolderEntries = new Dictionary<string, DropboxListFolder.ListFolderEntry>(StringComparer.OrdinalIgnoreCase) { { "/", new DropboxListFolder.ListFolderEntry() { Id = "/" } } };
        private string _teamMemberId;
        private string _userEmail;

        public new delegate bool ProcessDropboxItemDelegate(DropboxListFolder.ListFolderEntry item);
        public delegate void ProcessDropboxFolderDelegate(DropboxListFolder.ListFolderEntry item);

        public DropboxUserExporter(Configuration configuration) : base(configuration)
        {
            _configuration = configuration;
        }
        private void Setup()
        {
            if (_user.ObjectType == UserType.None || _user.ObjectType == UserType.File || _user.ObjectType == UserType.Folder)
            {
                if (_user.ProcessDocuments)
                {
                    _logger.Debug("Preparing Document Export from Dropbox");
                    //dropbox
                    if (_configuration.DropboxTeamMemberFileAccessTokenExport.Length == 0)
                    {
                        throw new Exception("Dropbox Export not properly initialized, please validate your account configuration for both Legacy Export Tenant and Team Member");
                    }
                    _logger.Debug("[REVIEW] WHAT IS THE BEST WAY TO ACCESS WITH ADMIN? => _serviceReader = new DropboxServiceReader(_configuration, true, _user.ExportName);");
                    var serviceInitArgs = new DropboxServiceInitArgs(_configuration, true, _user.ExportName);
                    _serviceReader = new DropboxServiceReader(_configuration, serviceInitArgs);
                    _userEmail = serviceInitArgs.UserEmail;
                    _serviceReader.SetUp(_userEmail);
                    _teamMemberId = _serviceReader.UserTeamMemberId;
                    //team members reference
                    _memberEmails = _serviceReader.GetTeamList().ToDictionary(x => x.Profile.TeamMemberId, x => x.Profile.Email);
                }
            }
        }

        protected override void ProcessAccount(UserStatistics statistics)
        {
            base.ProcessAccount(statistics);
        }

        protected override void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics)
        {
            //MigrationPlatformImport
            if (_configuration.IsExchangeWsImport())
            {
                //does not support GoogleDrive To OneDrive or GoogleDrive to SharePoint at same time
                if (_user.ProcessDocuments && _user.ProcessSites)
                {
                    throw new Exception("It is not supported to migrate a GoogleDrive account to OneDrive and SharePoint at same time. Please remove one of these options from command line and try again.");
                }

                if (!_user.ProcessDocuments && !_user.ProcessSites)
                {
                    throw new Exception("You must migrate at least one account at time, please configure MigrateDocuments or MigrateSites to migrate a GoogleDrive to a valid Microsoft SharePoint destination.");
                }
            }
            else if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleDrive)
            {
                if (!_user.ProcessDocuments)
                {
                    throw new Exception("GoogleDrive migration should be run with documents send SkipGoogleDriveFiles = false and to enable site creation SkipSharePointSiteCreation = false");
                }
            }
            else
            {
                throw new Exception("The MigrationPlatformImport applied is not supported valid values are GoogleDrive or Exchange");
            }
        }

        private void ProcessDocumentsSetup(UserConfiguration user)
        {
            if (_serviceReader != null)
            {
                _userStatistics.UpdateStatus("Getting Dropbox Files...", MigrationState.Processing);
                FileUtils.ProcessTopLevelFolder(_configuration, _monitor, _userStatistics, _user, DocumentLocationType.Private, null);
                DropboxListFolder.ListFolderEntry rootNode;
                string rootPath = string.Empty;
                List<DropboxListFolder.ListFolderEntry> allItems;
                bool hasRootPath = false;
                if (!string.IsNullOrEmpty(_user.DocumentsPath))
                {
                    rootPath = _user.DocumentsPath;
                    if (!rootPath.StartsWith("/"))
                    {
                        rootPath = "/" + rootPath;
                    }
                    hasRootPath = true;
                }
                allItems = new List<DropboxListFolder.ListFolderEntry>();
                DropboxFolderMetadata teamFolderMetadata;
                int skippedFoldersCount = rootPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).Count();

                //get the metadata for root folder only if a path was defined
                bool gettingAllItems = true;

                if (hasRootPath)
                {
                    rootNode = _serviceReader.GetMetadata(rootPath, true, true);

                    if (rootNode != null && rootNode.SharingInfo != null)
                    {
                        teamFolderMetadata = _serviceReader.GetFolderMetadata(rootNode.SharingInfo.SharedFolderId, _serviceReader.AdminTeamMemberId);
                        if (teamFolderMetadata != null)
                        {
                            rootNode.IsInsideTeamFolder = teamFolderMetadata.IsInsideTeamFolder;
                            rootNode.IsTeamFolder = teamFolderMetadata.IsTeamFolder;
                        }
                    }
                    if (rootNode == null)
                    {
                        throw new ArgumentNullException($"Found no root folder with path {rootPath} on Dropbox");
                    }
                    if (DropboxListFolder.ListFolderEntry.TagType.folder.Equals(rootNode.Tag))
                    {
                        _serviceReader.UpdateFolderPath(rootNode, skippedFoldersCount);
                        RegisterFolder(rootNode);
                        if (ProcessEntry(rootNode))
                        {
                            allItems.Add(rootNode);
                        }
                        else
                        {
                            gettingAllItems = false;
                        }
                    }
                    else
                    {
                        throw new Exception($"Enterprise root folder should be accessible as a folder type item. Check the DocumentsPath configuration {rootNode.Tag}");
                    }
                }

                if (gettingAllItems)
                {
                    allItems.AddRange(_serviceReader.GetUsersFoldersFiles(string.Empty, _processSingleDropboxItemDelegate, _processDropboxFolderDelegate, rootPath, hasRootPath, skippedFoldersCount, _serviceReader.AdminTeamMemberId));
                }
                ProcessStoredIds(allItems.ToList().Where(x => DropboxListFolder.ListFolderEntry.TagType.folder.Equals(x.Tag)).ToList(), true);
                ProcessStoredIds(allItems.ToList().Where(x => !DropboxListFolder.ListFolderEntry.TagType.folder.Equals(x.Tag)).ToList(), false);
            }
        }

        public IDisposableSourceStream GetStream()
        {
            string tempFile = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName);
            return new FileSourceStream(tempFile, (doc, startByte, length) =>
            {
                return _serviceReader.GetDropboxStream(doc, startByte, length, tempFile, 0);
            });
        }

        public FileHashRefresh GetRefreshedFileSHA256(string originalLocation)
        {
            DropboxListFolder.ListFolderEntry doc = _serviceReader.GetFileInformation(originalLocation);
            return new FileHashRefresh
            {
                Hash = doc.Hash,
                FileSize = doc.Size.Value,
            };
        }

        private void ProcessStoredIds(List<DropboxListFolder.ListFolderEntry> items, bool processFolderState)
        {
            foreach (DropboxListFolder.ListFolderEntry item in items)
            {
                string documentHash = $"{item.Id}{_fileToHashSeparator}{_user.ImportName}";
                if (_monitor != null)
                {
                    _monitor.CheckImport(documentHash, 0, _userStatistics, MessageType.FileExport);
                }
            }
            if (_monitor != null)
            {
                _monitor.ProcessStoredIds(_userStatistics, MessageType.FileExport, null);
                if (processFolderState)
                {
                    _monitor.ProcessFolders = false;
                }
            }
        }

        internal bool ProcessEntry(DropboxListFolder.ListFolderEntry item)
        {
            string documentHash;
            bool isFolder = DropboxListFolder.ListFolderEntry.TagType.folder.Equals(item.Tag);
            documentHash = $"{item.Id}{_fileToHashSeparator}{_user.ImportName}";
            DocumentFilterModel document = DocumentFilter.GetDocumentToFilter(
                hash: documentHash,
                userName: _user.ImportName,
                isFolder: isFolder,
                title: item.Name,
                created: item.ServerModified,
                modified: item.ServerModified);

            //Validate if document has allowed by Migration Rules
            // continue is control on documentFilter.IncludeMigration
            // if true, continue to next command lines to try migration
            // if false, must means it does not match migration rules it skips to the next
            if (!DocumentFilter.CheckDocumentRules(_configuration, document))
            {
                return false;
            }

            bool hadPermissionOnThisFile = false;
            bool exported = false;
            bool createdOnMemberAccount = false;
            FillMemberEmail(item);

            if (_listFolderEntries.ContainsKey(item.ParentPath))
            {
                item.ParentFolderId = _listFolderEntries[item.ParentPath].Id;
                //we also need to check if item tage it is a folder because lates the tage it is a file and come with sharing info
                if (item.Tag.Equals(DropboxListFolder.ListFolderEntry.TagType.folder) && _listFolderEntries.ContainsKey(item.ParentPath))
                {
                    DropboxListFolder.ListFolderEntry parentFolder = _listFolderEntries[item.ParentPath];

                    if (item.Users == null && parentFolder.Users != null)
                    {
                        item.Users = new List<DropboxListMembers.UserDetail>(parentFolder.Users);
                    }
                    if (item.Groups == null && parentFolder.Groups != null)
                    {
                        item.Groups = new List<DropboxListMembers.GroupDetail>(parentFolder.Groups);
                    }
                    if (item.Invitees == null && parentFolder.Invitees != null)
                    {
                        item.Invitees = new List<DropboxListMembers.InviteeDetail>(parentFolder.Invitees);
                    }
                }
            }

            if (item.Users != null)
            {
                createdOnMemberAccount = item.Users.Any(x => x.AccessType.Tag.Equals(DropboxListMembers.AccessType.AccessTypeTag.owner) && x.User.TeamMemberId != null && x.User.TeamMemberId.Equals(_teamMemberId));
                hadPermissionOnThisFile = item.Users.Any(x => x.User.TeamMemberId != null && x.User.TeamMemberId.Equals(_teamMemberId));
            }
            //check only if the target user is a folder member
            if (item.Groups != null && !hadPermissionOnThisFile && _serviceReader.UserTeamMemberProfile != null
                && _serviceReader.UserTeamMemberProfile.Groups != null && _serviceReader.UserTeamMemberProfile.Groups.Count > 0)
            {
                var groupDetail = item.Groups.FirstOrDefault(x => _serviceReader.UserTeamMemberProfile.Groups.Contains(x.Group.GroupId));

                if (groupDetail != null)
                {
                    hadPermissionOnThisFile = true;
                    _logger.Debug(string.Format("Member had access to file from group {0} on file {1}", groupDetail, item.Id));
                }
            }

            if (item.SharingInfo != null)
            {
                string sharedFolderId = string.Empty;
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
                    throw new Exception("Document/Folder is shared but it was not possibled to read the shared folder id");
                }
                
                if (_serviceReader.IsTeamOwner)
                {
                    if (item.IsTeamFolder || item.IsInsideTeamFolder)
                    {
                        if (!_externalMembersFolderIds.Contains(sharedFolderId))
                        {
                            _externalMembersFolderIds.Add(sharedFolderId);
                        }
                    }
                }
            }

            if (item.SharingInfo == null)
            {
                createdOnMemberAccount = true;
            }

            _logger.Debug("Processing Item name {0} hadPermissionOnThisFile {1} isAlreadyMember {2} isFolderOrParentFolderAvaible {3}", item.PathDisplay, createdOnMemberAccount, hadPermissionOnThisFile, FileIsSharedWithOtherUserAccounts(item));

            string documentHashWithTenant = EntryHelpers.GetEntryHash(item);

            bool isVersionNew = !isFolder &&
                FileUtils.ForceRemigrationOverSize(_configuration, documentHash, item.Size.HasValue ? item.Size.Value : 0);

            string historyResult;
            if (!isVersionNew && !isFolder && MigrationHistoryManager.HadHistoryResult(_configuration, _user.ImportName, documentHash, out historyResult))
            {
                isVersionNew = FileUtils.ForceRemigration(_configuration, documentHash, historyResult, documentHashWithTenant, item.Size != null ? item.Size.Value : 0);
                if (!isVersionNew)
                {
                    _logger.Debug("The document {0} was cleared from process context since simple history validation was enough to mark as previuos migrated", documentHash);
                    ItemResult.SaveAlreadyMigratedResult(_configuration, _userStatistics, documentHash, _user.ImportName, MessageType.FileExport, true, true);
                    return false;
                }
                _logger.Debug("The document {0} was marked as not migrated with simpleHash {1} and infoHistory {2}", documentHash, documentHashWithTenant, historyResult);
            }
            ItemResultExport result = ItemExporterBase.GetItemResultExport(_configuration, documentHash, _user.ImportName, MessageType.FileExport);

            result.Details = string.Format("{0} - {1}", item.PathDisplay, isFolder ? "folder" : "file");

            try
            {
                // updatedBy
                // Followgin cases (the same migration db will run some of them and others maybe not, since all has filter from previews migration, there should be no duplicates)
                // 1. Created By TeamMember (the owner of the admin file por folder access token). This works for import files under previews import migration (previews import was not need permission to access)
                // 2. Explicit shared files between 1 user with its contents. No filter must be applied, since it should not import all users folders, only explicit per user import. This works for user file or folders imports, in this case check the user id in sharing members
                // 3. Group Share for folders. This works for user folders imports where the user has access to the folder through group share. In this case check also the user id under groups list (maybe must requiest for API a list of users inside a group to check it.
                if (createdOnMemberAccount)
                {
                    _logger.Debug("[NEW FILE] Folder {0} {1}", item.PathDisplay, documentHash);
                    exported = ProcessItemOnExporter(item, isFolder, documentHash, exported, documentHashWithTenant, isVersionNew, result);
                }
                else if (FileIsSharedWithOtherUserAccounts(item) && _serviceReader.IsTeamOwner)
                {
                    _logger.Debug("[NEW FILE] Folder {0} {1}", item.PathDisplay, documentHash);
                    exported = ProcessItemOnExporter(item, isFolder, documentHash, exported, documentHashWithTenant, isVersionNew, result);
                }
                else if (hadPermissionOnThisFile && !createdOnMemberAccount && !item.IsInsideTeamFolder && !item.IsTeamFolder)
                {
                    //ignoring share only since it will not be migrated until a future switch (runLevel?)
                    //test scenario/site "Root/TestSites/TSITE100/Shared Documents/Shared Documents Admin/Some Test/Shared on Metadata Folder"
                    _logger.Debug("[IGNORED] {0} Folder {1} [due to share] {2}", isFolder ? "Folder" : "File", item.PathDisplay, documentHash);
                }
                else if (item.IsInsideTeamFolder || item.IsTeamFolder)
                {
                    _logger.Debug("[IGNORED] Folder {0} {1} [due to team folder]", item.PathDisplay, documentHash);
                }
                else
                {
                    _logger.Warn("[IGNORED] Folder {0} {1} createdOnMemberAccount[{2}] hadPermissionOnThisFile[{3}] isTeamFolder[{4}]", item.PathDisplay, documentHash, createdOnMemberAccount, hadPermissionOnThisFile, item.IsInsideTeamFolder || item.IsTeamFolder);
                }
            }
            catch (Exception ex)
            {
                _userStatistics.DocumentExportFailure++;
                ItemExporterBase.SaveItemError(result, _user.ImportName, documentHash, MessageType.FileExport, ex);
                if (isFolder)
                {
                    throw;
                }
            }
            return exported;
        }

        /// <summary>
        /// Check if the file is a result from a folder shared on other user member account. e.g.: Shared Folder X, Shared Folder Y, Team A Folder where you are member but not admin
        /// The admin did not shared this folder with you e.g.: he could have shared it with other users, but not you.
        /// This method validates if the admin files, since all the admin have shared content should be be seent through the team reader access tokens
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool FileIsSharedWithOtherUserAccounts(DropboxListFolder.ListFolderEntry item)
        {
            bool result = (item.IsTeamFolder || item.IsInsideTeamFolder);
            if (result == false){
                result = _externalMembersFolderIds.Contains(item?.SharingInfo?.ParentSharedFolderId);
            }
            return result;
        }

        private bool ProcessItemOnExporter(DropboxListFolder.ListFolderEntry item, bool isFolder, string documentHash, bool hadPermissionOnThisFile, string documentHashWithTenant, bool isNewVersion, ItemResultExport result)
        {
            using (DropboxFileExporter exporter = new DropboxFileExporter(_configuration, _user, documentHash, MessageType.FileExport))
            {
                if (exporter.ExportEntry(item, _userStatistics, isFolder, _userEmail, documentHashWithTenant, isNewVersion))
                {
                    result.Save(true);
                    _userStatistics.DocumentExportSuccess++;
                    _logger.Debug("Document Exporter - Exprot sucesss filename " + item.Name);
                    hadPermissionOnThisFile = true;
                }
            }
            return hadPermissionOnThisFile;
        }

        private void FillMemberEmail(DropboxListFolder.ListFolderEntry item)
        {
            //Scenario: Export not allowed due not having explicit access to file
            //  Dropbox return the Users.User.TeamMemberId null value so it is expected a null exceptino here e.g.: member "abc" has full admin access, but does not have access to Shared Document Root/TestSites/TSITE83/Shared Documents/Shared Document Admin/DOPEHHHH.png

            if (item.Users != null && _configuration.DropboxDocumentSharingType != DocumentEmailSharingType.None)
            {
                foreach (DropboxListMembers.UserDetail user in item.Users)
                {
                    if (user.User.TeamMemberId != null)
                    {
                        if (_memberEmails.ContainsKey(user.User.TeamMemberId))
                        {
                            user.User.MemberEmail = _memberEmails[user.User.TeamMemberId];
                        }
                    }
                    else
                    {
                        _logger.Debug(string.Format("The user {0} has no metadata in team member list", user.User));
                    }
                }
            }
        }

        public void TestConnection()
        {
            _user = new UserConfiguration(_configuration)
            {
                ExportObjectType = UserType.None,
                ProcessDocuments = true,
                ExportName = _configuration.DropboxTestUserNameExport
            };
            Setup();
        }

        public void TestAsUser()
        {
            _serviceReader.GetUsersFoldersFiles(string.Empty, null, null, string.Empty, false, 0, null, true);
        }

        internal void RegisterFolder(DropboxListFolder.ListFolderEntry folder)
        {
            if (!_listFolderEntries.ContainsKey(EntryHelpers.NormalizePath(folder.PathLower)))
            {
                _listFolderEntries.Add(EntryHelpers.NormalizePath(folder.PathLower), folder);
            }
        }
        private bool MembershipGetBelongsToAdmin(DropboxListMembers.UserDetail member)
        {
            return (member.AccessType.Tag.Equals(DropboxListMembers.AccessType.AccessTypeTag.owner) && member.User.TeamMemberId != null && member.User.TeamMemberId.Equals(_teamMemberId));
        }
        private bool MembershipUserBelongsToMe(DropboxListMembers.UserDetail member)
        {
            return (member.User.TeamMemberId != null && member.User.TeamMemberId.Equals(_teamMemberId));
        }
        private bool MembershipGroupBelongsToMe(DropboxListMembers.GroupDetail groupDetail)
        {
            return _serviceReader.UserTeamMemberProfile.Groups.Contains(groupDetail.Group.GroupId);
        }
    }

}
