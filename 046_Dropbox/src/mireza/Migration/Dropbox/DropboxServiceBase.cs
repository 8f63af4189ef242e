/*
 * Wraps calls to the Dropbox service for a migration export. It lists team members, looks up a
 * member by email, walks a user's folder tree and collects the sharing members of folders and
 * files. Every call goes through the shared _request and RetryExecuter, and each sends
 * _userTeamMemberId plus, in most calls, an admin member id. GetUsersFoldersFiles pages through
 * one folder and hands each entry to ProcessItem, which fetches sharing data, runs the caller's
 * folder and item delegates, and calls GetUsersFoldersFiles again for accepted subfolders, so the
 * tree is walked depth first. EnvironmentScan instead reads a single page and handles its entries
 * in parallel, so the account-email cache and the scan result's file list are reached only under
 * locks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Common;
using NLog;
using Newtonsoft.Json;
using Polly;
using mireza.Migration.Core;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Concurrent;
using mireza.Migration.Dropbox.Requests.V2;
using mireza.Migration.Dropbox.Models.V2;
using mireza.Migration.Dropbox.EnvironmentScan;

namespace mireza.Migration.Dropbox
{
    /// <summary>
    /// Holds the request plumbing and per-user state shared by the listing methods. A concrete
    /// subclass supplies SetUp. Every method here reads _userTeamMemberId but none of them assigns
    /// it.
    /// </summary>
    public abstract class DropboxServiceBase
    {
        /// <summary>
        /// Maps an outside account id to the email found for it, so each account is looked up at
        /// most once per service instance. Every access takes a lock on the dictionary, because
        /// EnvironmentScan reaches it from parallel calls.
        /// </summary>
        private readonly Dictionary<string, string> cacheUserAccount = new Dictionary<string, string>();
        /// <summary>
        /// Sends every request in this class. It is built once in the constructor from the
        /// configuration and init args and then reused for all paging and recursive calls.
        /// </summary>
        protected DropboxRequest _request;
        protected string _userId;
        /// <summary>
        /// Passed as the third argument of every PostRequest call in this class.
        /// GetSharedFileMembers also compares it with the admin id to decide whether to send the
        /// admin id at all.
        /// </summary>
        protected string _userTeamMemberId;
        protected DropboxUserProfile.Profile _userTeamMemberProfile;
        /// <summary>
        /// Entry names that IsIndividualFolder treats as a member's own folder at the team root.
        /// The list starts empty, so with no names added, AddTeamFolders drops nothing.
        /// </summary>
        protected List<string> _teamMemberNames = new List<string>();
        protected Configuration _configuration;
        protected readonly IRetryExecuter RetryExecuter;
        /// <summary>
        /// Its root_namespace_id is compared with each root entry's ParentSharedFolderId in
        /// IsIndividualFolder. While this is null, AddTeamFolders returns the listing unchanged.
        /// </summary>
        protected DropboxCurrentUserAccount.RootInfo _currentAccountRootInfo;
        /// <summary>
        /// Guards result.Files in PopulateFolderContent, which runs on several threads at once
        /// under Parallel.ForEach in EnvironmentScan.
        /// </summary>
        private readonly object _syncRoot = new object();
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Rejects a null configuration or null init args before any field is set. It then builds
        /// the request object and one retry executer that every later call shares.
        /// </summary>
        protected DropboxServiceBase(Configuration configuration, IDropboxServiceInitArgs dropboxServiceInitArgs)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(dropboxServiceInitArgs, nameof(dropboxServiceInitArgs));
            _configuration = configuration;
            _request = new DropboxRequest(_configuration, dropboxServiceInitArgs);
            // The retry count comes from DropboxRetryCountExport. The two numeric arguments are
            // passed as written. Because there is a single executer, the same retry settings apply
            // to every request in this class.
            RetryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(_configuration.DropboxRetryCountExport, 400, 10000));
        }
        /// <summary>
        /// Implemented by the subclass to prepare the instance for the user identified by the
        /// email, before the listing methods are used.
        /// </summary>
        public abstract void SetUp(string email);
        /// <summary>
        /// This method will check if the provided file belong to the user.
        /// </summary>
        /// <param name="fileId">Id of the file being analyzed.</param>
        /// <param name="userTeamMemberId">Team member id of the user.</param>
        /// <param name="adminMemberId">Team member id of the admin.</param>
        /// <returns></returns>
        public bool IsSharedFileOwner(string fileId, string userTeamMemberId, string adminMemberId)
        {
            // Pages through the file's member list and returns true as soon as one page has a
            // member whose access tag is "owner" and whose team member id equals userTeamMemberId.
            // It returns false when the pages run out or when any exception occurs. Failures are
            // logged as warnings and never thrown to the caller.
            bool isOwner = false;

            try
            {
                // The false form of the url is used for the first page only. Once a cursor
                // arrives, the loop switches to the true form for continuation pages.
                var url = MessageTexts.GetWarningWithFlagSuffix(false);
                // Asks for up to 300 members per page, including members inherited from parent
                // folders, so a file owned through its folder is still matched.
                var parameters = new FileSharedMembersParameters { File = fileId, IncludeInherited = true, Limit = 300 };
                var continueProcess = true;
                var parameterCursor = new CursorResponse();

                while (continueProcess)
                {
                    try
                    {
                        var additionalHeader = string.Empty;
                        // A non-empty cursor means a continuation page. In that case the body is
                        // only the serialized cursor, because the file id and limit were already
                        // given on the first page.
                        if (!string.IsNullOrEmpty(parameterCursor.Cursor))
                        {
                            additionalHeader = JsonConvert.SerializeObject(parameterCursor, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                            url = MessageTexts.GetWarningWithFlagSuffix(true);
                        }
                        else
                        {
                            additionalHeader = JsonConvert.SerializeObject(parameters, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                        }

                        // The raw response is produced inside RetryExecuter under the label
                        // "executingGetFileShareMembers", so transient failures are retried before
                        // the inner catch sees them. The response is then deserialized into
                        // DropboxListMembers.
                        var result = JsonConvert.DeserializeObject<DropboxListMembers>(RetryExecuter.Execute(() => _request.PostRequest(
                        url,
                        additionalHeader,
                        this._userTeamMemberId,
                        DropboxRequest.RequestMethod.Post,
                        adminMemberId), "executingGetFileShareMembers"));

                        if (result != null && result.Users != null && result.Users.Any())
                        {
                            // The match is an exact, case-sensitive comparison on both the tag and
                            // the id. For example, users [{tag "editor", id A}, {tag "owner", id
                            // B}] with userTeamMemberId B give true and the loop breaks; with
                            // userTeamMemberId A they give false and paging continues.
                            isOwner = result.Users.Any(x => x.AccessType != null && x.AccessType.Tag.Equals("owner") && x.User != null && x.User.TeamMemberId != null && x.User.TeamMemberId.Equals(userTeamMemberId));
                            if (isOwner)
                            {
                                break;
                            }
                        }

                        // The cursor of the page just read drives the next request. A null cursor
                        // means there are no more pages, and the last computed isOwner is
                        // returned.
                        parameterCursor.Cursor = result.Cursor;
                        if (parameterCursor.Cursor == null)
                        {
                            break;
                        }

                    }
                    catch (Exception e)
                    {
                        // An error on any page ends the search with false, even if later pages
                        // might have held the owner. Retries have already been spent by
                        // RetryExecuter at this point.
                        Logger.Warn(e, "IsSharedFileOwner failed to get shared file [{0}] from file [{1}]", userTeamMemberId, fileId);
                        isOwner = false;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // Covers failures outside the paging loop and gives the same false result, so
                // callers never see an exception from this method.
                Logger.Warn(e, "IsSharedFileOwner failed to get shared file [{0}] from file [{1}]", userTeamMemberId, fileId);
                isOwner = false;
            }

            return isOwner;
        }

        /// <summary>
        /// This method will check if the provided shared folder belong to the user.
        /// </summary>
        /// <param name="sharedFolderId">Id of the shared folder being analyzed.</param>
        /// <param name="userTeamMemberId">Team member id of the user.</param>
        /// <param name="adminMemberId">Team member id of the admin.</param>
        /// <returns></returns>
        public bool IsSharedFolderOwner(string sharedFolderId, string userTeamMemberId, string adminMemberId)
        {
            // Follows the same paging and owner test as IsSharedFileOwner. Here the first page is
            // requested by shared folder id alone, with no member limit, and the url comes from
            // GetNoteWithFlagSuffix. Every failure is logged and yields false.
            bool isOwner = false;

            try
            {
                var url = MessageTexts.GetNoteWithFlagSuffix(false);

                var continueProcess = true;
                var parameterCursor = new CursorResponse();

                while (continueProcess)
                {
                    try
                    {
                        var additionalHeader = string.Empty;
                        if (!string.IsNullOrEmpty(parameterCursor.Cursor))
                        {
                            additionalHeader = JsonConvert.SerializeObject(parameterCursor, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                            url = MessageTexts.GetNoteWithFlagSuffix(true);
                        }
                        else
                        {

                            // The first page body names only the shared folder. Later pages
                            // replace it with the cursor body.
                            var sharedFolderIdParameters = new ShareFolderActionsRequest() { SharedFolderId = sharedFolderId };
                            additionalHeader = JsonConvert.SerializeObject(sharedFolderIdParameters, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                        }

                        var result = JsonConvert.DeserializeObject<DropboxListMembers>(RetryExecuter.Execute(() => _request.PostRequest(
                        url,
                        additionalHeader,
                        this._userTeamMemberId,
                        DropboxRequest.RequestMethod.Post,
                        adminMemberId), "executingGetFolderShareMembers"));

                        if (result != null && result.Users != null && result.Users.Any())
                        {
                            // Same exact owner and id comparison as for files. A match on any page
                            // stops paging and returns true.
                            isOwner = result.Users.Any(x => x.AccessType != null && x.AccessType.Tag.Equals("owner") && x.User != null && x.User.TeamMemberId != null && x.User.TeamMemberId.Equals(userTeamMemberId));
                            if (isOwner)
                            {
                                break;
                            }
                        }

                        // A null cursor ends the loop. A non-empty cursor triggers a continuation
                        // request with the true form of the url.
                        parameterCursor.Cursor = result.Cursor;
                        if (parameterCursor.Cursor == null)
                        {
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Warn(e, "IsSharedFolderOwner failed to get shared folder [{0}] from file [{1}]", userTeamMemberId, sharedFolderId);
                        isOwner = false;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Warn(e, "IsSharedFolderOwner failed to get shared folder [{0}] from file [{1}]", userTeamMemberId, sharedFolderId);
                isOwner = false;
            }

            return isOwner;
        }

        /// <summary>
        /// Collects every member of the team across all pages and returns them in page order. Both
        /// the user id and the admin id passed to the request are null, so the call is made at team
        /// level. Any failure, including a null response, is logged and rethrown.
        /// </summary>
        public List<DropboxTeamMember.Member> GetTeamList()
        {
            try
            {
                var result = new List<DropboxTeamMember.Member>();

                // The first request serializes an empty UserParameters. Null fields are dropped by
                // NullValueHandling.Ignore, so no cursor is sent on the first page.
                var parameterCursor = new UserParameters();

                while (true)
                {
                    var additionalHeader = JsonConvert.SerializeObject(parameterCursor, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                    // The url is chosen from the current cursor, so the first page (null cursor)
                    // and continuation pages can go to different endpoints.
                    var url = MessageTexts.GetTextWithOptionalValue(parameterCursor.Cursor);

                    var jsonResult = JsonConvert.DeserializeObject<DropboxTeamMember.TeamMembers>(RetryExecuter.Execute(() => _request.PostRequest(
                    url,
                    additionalHeader,
                    null,
                    DropboxRequest.RequestMethod.Post,
                    null), "executingGetTeamMembers"));

                    // A response that deserializes to null is turned into an exception. The catch
                    // below logs it and rethrows it, so the caller never receives a partial list.
                    if (jsonResult == null)
                    {
                        throw new ArgumentNullException(nameof(jsonResult), "GetTeamList null result");
                    }

                    result.AddRange(jsonResult.Members);

                    Logger.Debug($"members count: {jsonResult.Members.Count}, cursor {jsonResult.Cursor} ,hasMore {jsonResult.HasMore}");

                    // HasMore, not the cursor, decides when to stop. A page with HasMore false
                    // ends the loop after its members have been added.
                    if (!jsonResult.HasMore)
                    {
                        break;
                    }

                    // Each continuation request carries only the cursor returned by the previous
                    // page.
                    parameterCursor = new UserParameters { Cursor = jsonResult.Cursor };
                }

                return result;
            }
            catch (Exception err)
            {
                Logger.Warn(err, "GetTeamList Failed {0}", err.Message);
                throw;
            }
        }

        /// <summary>
        /// Looks up one team member by email with a single request and returns the deserialized
        /// profile list. An invalid email, a reply starting with "not_found", or any request or
        /// parse failure is logged and rethrown to the caller.
        /// </summary>
        public List<DropboxUserProfile> GetTeamMemberInfo(string email)
        {
            try
            {
                if (!StringUtil.IsValidEmail(email))
                {
                    throw new DropboxExporterException(string.Format("Could not get team member info from email '{0}', because is not a valid email. Pass an email ou the member id", email));
                }

                var url = MessageTexts.GetTitleText();
                var parameterCursor = new MemberListResponse();
                parameterCursor.Members = new List<MemberEmailRecord>();
                // The selector tag "email" tells the service to match this record by email
                // address. Exactly one record is sent, so at most one member is looked up.
                parameterCursor.Members.Add(new MemberEmailRecord { Tag = "email", Email = email });

                var additionalHeader = JsonConvert.SerializeObject(parameterCursor, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                var returnJson = RetryExecuter.Execute(() => _request.PostRequest(url, additionalHeader, null, DropboxRequest.RequestMethod.Post, null), "executingGetTeamMemberInfo");
                // The raw text is checked before deserializing, because a not-found reply is not a
                // profile list and would otherwise fail to parse with a less clear error.
                if (returnJson.StartsWith("not_found"))
                {
                    throw new DropboxExporterException(string.Format("Could not get team member info for email '{0}'. Check if the provided member is part of the company team.", email));
                }

                // The reply is parsed as a list, even though the request names a single member.
                var result = JsonConvert.DeserializeObject<List<DropboxUserProfile>>(returnJson);

                return result;
            }
            catch (Exception err)
            {
                Logger.Warn(err, "GetTeamMemberInfo Failed {0}", err.Message);
                throw;
            }
        }

        /// <summary>
        /// Convenience overload that runs the scan without cancellation.
        /// </summary>
        public DropboxEnvironmentScanResults EnvironmentScan(string folderPath, bool processPermissions, string cursor = null, string adminTeamMemberId = null)
        {
            return EnvironmentScan(folderPath, processPermissions, CancellationToken.None, cursor, adminTeamMemberId);
        }

        /// <summary>
        /// Reads one page of the non-recursive listing of folderPath, or the page after cursor when
        /// a cursor is given. It enriches each entry in parallel and returns the page's HasMore and
        /// Cursor, so the caller can call again with that cursor to continue. Any failure,
        /// including cancellation, is rethrown as DropboxExporterException.
        /// </summary>
        public DropboxEnvironmentScanResults EnvironmentScan(string folderPath, bool processPermissions, CancellationToken cancellationToken, string cursor = null, string adminTeamMemberId = null)
        {
            try
            {
                var result = new DropboxEnvironmentScanResults();
                Logger.Debug("executing EnvironmentScan");

                var userUrl = MessageTexts.GetLabelWithFlagSuffix(false);
                var jsonCursor = string.Empty;

                // When a cursor is supplied, folderPath is ignored. The body holds only the cursor
                // and the url switches to its continuation form.
                if (!string.IsNullOrEmpty(cursor))
                {
                    var parameterEntry = new CursorResponse { Cursor = cursor };
                    jsonCursor = JsonConvert.SerializeObject(parameterEntry, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                    userUrl = MessageTexts.GetLabelWithFlagSuffix(true);
                }
                else
                {
                    // The page size comes from DropboxMaximumResultsPerRequestExport. Recursive is
                    // false, so only direct children of folderPath are listed.
                    var parameterEntry = new ListFolderRequest { IncludeHasExplicitSharedMembers = true, IncludeMediaInfo = true, Path = folderPath, Recursive = false, Limit = _configuration.DropboxMaximumResultsPerRequestExport };
                    jsonCursor = JsonConvert.SerializeObject(parameterEntry, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                }

                var folder = JsonConvert.DeserializeObject<DropboxListFolder>(RetryExecuter.Execute(() => _request.PostRequest(
                userUrl,
                jsonCursor,
                this._userTeamMemberId,
                DropboxRequest.RequestMethod.Post,
                adminTeamMemberId), "executingUsersFolderFileList"));

                if (folder == null)
                {
                    throw new DropboxExporterException("Could not get the user folder list");
                }

                // Entries run concurrently and the cancellation token stops new entries from
                // starting. PopulateFolderContent catches its own errors, so one failing entry
                // does not stop the others.
                Parallel.ForEach(folder.Entries, new ParallelOptions { CancellationToken = cancellationToken }, entry => PopulateFolderContent(result, entry, processPermissions, adminTeamMemberId));

                // Copies the paging state of the listing, not of the entry processing, so HasMore
                // stays accurate even if some entries failed.
                result.HasMore = folder.HasMore;
                result.Cursor = folder.Cursor;
                return result;
            }
            catch (Exception err)
            {
                Logger.Warn(err, "GetUsersFoldersFiles failed: {0}", err.Message);
                // The new exception carries only the message text of the caught one, not the
                // original exception object.
                throw new DropboxExporterException("GetUsersFoldersFiles failed: " + err.Message);
            }
        }

        /// <summary>
        /// Sorts one scan entry by its tag. A folder with sharing info gets its shared id resolved,
        /// optionally its members, and then its metadata before being added to Folders. A file gets
        /// its members only when permissions are requested and it has explicit shared members.
        /// Entries with any other tag are skipped, and an exception drops the entry from the
        /// results after logging.
        /// </summary>
        private void PopulateFolderContent(DropboxEnvironmentScanResults result, DropboxListFolder.ListFolderEntry entry, bool processPermissions, string adminMemberId)
        {
            try
            {
                string sharedFolderId;
                DropboxFolderMetadata folderMetadata = null;

                if ("folder".Equals(entry.Tag))
                {
                    Logger.Debug("found folder [{0}]", entry.PathLower);

                    if (entry.SharingInfo != null)
                    {
                        // The folder's own SharedFolderId wins over ParentSharedFolderId. If both
                        // are null, an empty id is used for the member and metadata calls.
                        sharedFolderId = string.Empty;

                        if (entry.SharingInfo.SharedFolderId != null)
                        {
                            sharedFolderId = entry.SharingInfo.SharedFolderId;
                        }
                        else if (entry.SharingInfo.ParentSharedFolderId != null)
                        {
                            sharedFolderId = entry.SharingInfo.ParentSharedFolderId;
                        }

                        if (processPermissions)
                        {
                            Logger.Debug("trying to get shared members");
                            GetSharedFolderMembers(sharedFolderId, entry, adminMemberId);
                            Logger.Debug("got shared members");
                        }

                        // Metadata is fetched whenever sharing info exists, even when
                        // processPermissions is false. Folders without sharing info are added with
                        // null Metadata.
                        folderMetadata = GetFolderMetadata(sharedFolderId, adminMemberId);
                    }

                    result.Folders.Add(new DropboxEnvironmentScanFolderItem { Entry = entry, Metadata = folderMetadata });
                }
                else if ("file".Equals(entry.Tag))
                {
                    if (processPermissions && entry.HasExplicitSharedMembers)
                    {
                        Logger.Debug("found file [{0}]", entry.PathLower);
                        GetSharedFileMembers(entry, adminMemberId);
                    }

                    // Files are appended under _syncRoot because several PopulateFolderContent
                    // calls run at once on the same result.
                    lock (_syncRoot)
                    {
                        result.Files.Add(entry);
                    }
                }
            }
            catch (Exception err)
            {
                // The error is logged and not rethrown, so Parallel.ForEach in EnvironmentScan
                // keeps processing the remaining entries.
                Logger.Error(err, "PopulateFolderContent failed: {0}", err.Message);
            }
        }

        /// <summary>
        /// This method returns metadata for a given folder.
        /// </summary>
        /// <param name="sharedFolderId">The SharedFolderId of the folder.</param>
        /// <param name="adminMemberId">Team member id of the admin member of the company.</param>
        /// <param name="pathRoot">Path root sent with the request.</param>
        /// <returns></returns>
        public DropboxFolderMetadata GetFolderMetadata(string sharedFolderId, string adminMemberId = null, string pathRoot = null)
        {
            // Sends one request naming the shared folder, forwarding pathRoot as the last
            // argument. It returns the deserialized metadata, or null when the raw reply is null.
            // Errors are logged by both catch blocks and then rethrown.
            try
            {
                var userUrl = MessageTexts.GetActionText();
                var parameterEntry = new FolderMetadataParameters();
                parameterEntry.SharedFolderId = sharedFolderId;

                try
                {
                    var jsonParameter = JsonConvert.SerializeObject(parameterEntry, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                    var jsonResult = RetryExecuter.Execute(() => _request.PostRequest(
                        userUrl,
                        jsonParameter,
                        this._userTeamMemberId,
                        DropboxRequest.RequestMethod.Post,
                        adminMemberId,
                        pathRoot), "executingGetMetadata");

                    // Only a null reply gives null. Any other text is deserialized, and a parse
                    // error goes to the catch blocks.
                    if (jsonResult != null)
                    {
                        return JsonConvert.DeserializeObject<DropboxFolderMetadata>(jsonResult);
                    }

                    return null;
                }
                catch (Exception err)
                {
                    Logger.Warn(err, "GetFolderMetadata failed {0}", err.Message);
                    throw;
                }
            }
            catch (Exception err)
            {
                Logger.Warn(err, "GetFolderMetadata failed {0}", err.Message);
                throw;
            }
        }

        public List<DropboxListFolder.ListFolderEntry> GetUsersFoldersFiles(
            string parentFolderName,
            DropboxUserExporter.ProcessDropboxItemDelegate processItem,
            DropboxUserExporter.ProcessDropboxFolderDelegate processFolder,
            string folderPath,
            bool hasAlternateRoot,
            int folderDepth,
            string adminMemberId,
            bool testConnection = false,
            string pathRoot = null,
            bool isTeamSpace = false,
            bool isRootFolder = false)
        {
            // Lists one folder page by page. Each entry is passed to ProcessItem with recursive
            // set to true, and its collected items are appended. Because ProcessItem calls back
            // into this method for accepted subfolders, the returned list holds the whole accepted
            // tree below folderPath. With testConnection, only the first page's raw entries are
            // returned and no delegates run.
            var result = new List<DropboxListFolder.ListFolderEntry>();

            try
            {
                var continueProcess = true;
                Logger.Debug("executing GetUsersFoldersFiles");

                // The listing itself is non-recursive and capped at
                // DropboxMaximumResultsPerRequestExport entries per page. Depth is handled here
                // through recursion.
                var parameterEntry = new ListFolderRequest { IncludeHasExplicitSharedMembers = true, IncludeMediaInfo = true, Path = folderPath, Recursive = false, Limit = _configuration.DropboxMaximumResultsPerRequestExport };
                var userUrl = MessageTexts.GetLabelWithFlagSuffix(false);
                var parameterCursor = new CursorResponse();
                // Counts pages. Page 0 sends parameterEntry, and every later page sends the saved
                // cursor with the continuation url.
                var i = 0;
                DropboxListFolder folder;

                do
                {
                    var additionalHeader = string.Empty;

                    if (i > 0)
                    {
                        additionalHeader = JsonConvert.SerializeObject(parameterCursor, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                        userUrl = MessageTexts.GetLabelWithFlagSuffix(true);
                    }
                    else
                    {
                        additionalHeader = JsonConvert.SerializeObject(parameterEntry, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                    }

                    // pathRoot is forwarded only for team-space listings. Other listings send null
                    // in that position.
                    folder = JsonConvert.DeserializeObject<DropboxListFolder>(RetryExecuter.Execute(() => _request.PostRequest(
                        userUrl,
                        additionalHeader,
                        this._userTeamMemberId,
                        DropboxRequest.RequestMethod.Post,
                        adminMemberId,
                        isTeamSpace ? pathRoot : null), "executingUsersFolderFileList"));

                    if (folder == null)
                    {
                        throw new DropboxExporterException("Could not get the user folder list");
                    }

                    // Used to check connectivity. It stops after one page without team filtering,
                    // delegates or recursion.
                    if (testConnection)
                    {
                        result.AddRange(folder.Entries);
                        break;
                    }

                    // Team filtering runs only on the root listing of a team space where pathRoot
                    // is set, and AddTeamFolders may remove member folders from it.
                    if (!string.IsNullOrEmpty(pathRoot) && isRootFolder)
                    {
                        folder.Entries = AddTeamFolders(folder.Entries);
                    }

                    foreach (var item in folder.Entries)
                    {
                        // The flag is set before ProcessItem runs, because ProcessItem reads it to
                        // decide whether to pass pathRoot and to pass isTeamSpace into the
                        // recursive call.
                        item.IsTeamSpace = isTeamSpace;
                        var args = new DropboxProcessItemArgs(processItem, processFolder, adminMemberId, true)
                        {
                            Entry = item,
                            FolderPath = folderPath,
                            HasAlternateRoot = hasAlternateRoot,
                            FolderDepth = folderDepth,
                            PathRoot = pathRoot
                        };
                        // ProcessItem writes accepted entries, and for folders everything found
                        // beneath them, into args.Items, which is then appended to this page's
                        // result.
                        ProcessItem(args);
                        result.AddRange(args.Items);
                    }

                    parameterCursor.Cursor = folder.Cursor;

                    // The cursor is saved before the HasMore check, so a continuing loop always
                    // sends the newest cursor.
                    if (!folder.HasMore)
                    {
                        continueProcess = false;
                    }

                    Logger.Debug($"folder result: {result.Count}, cursor: {folder.Cursor}");

                    i++;
                } while (continueProcess);

                Logger.Debug($"result: {result.Count}");

                return result;
            }
            catch (Exception err)
            {
                Logger.Warn(err, "GetUsersFoldersFiles failed: {0}", err.Message);
                // Recursive calls wrap their own failures before this catch sees them. For
                // example, a failure one level down surfaces as "GetUsersFoldersFiles failed:
                // GetUsersFoldersFiles failed: ...".
                throw new DropboxExporterException("GetUsersFoldersFiles failed: " + err.Message);
            }
        }

        /// <summary>
        /// Unpacks the argument object into the private overload. Entries accepted by the item
        /// delegate are appended to dropboxProcessItemArgs.Items.
        /// </summary>
        public void ProcessItem(DropboxProcessItemArgs dropboxProcessItemArgs)
        {
            ProcessItem(dropboxProcessItemArgs.AdminMemberId, dropboxProcessItemArgs.Entry, dropboxProcessItemArgs.ProcessFolder, dropboxProcessItemArgs.FolderPath, dropboxProcessItemArgs.HasAlternateRoot, dropboxProcessItemArgs.FolderDepth, dropboxProcessItemArgs.ProcessItem, dropboxProcessItemArgs.Recursive, dropboxProcessItemArgs.Items, dropboxProcessItemArgs.PathRoot);
        }

        /// <summary>
        /// First enriches the entry. A shared folder gets its members plus team-folder flags from
        /// its metadata, and a file with explicit members gets its members. Failures in that step
        /// are rethrown as DropboxExporterException naming the path. Next, for folders with a
        /// processFolder delegate, the path is trimmed and the delegate runs. Then the item
        /// delegate decides whether the entry is kept and whether a kept folder is walked
        /// recursively.
        /// </summary>
        private void ProcessItem(string adminMemberId, DropboxListFolder.ListFolderEntry entry, DropboxUserExporter.ProcessDropboxFolderDelegate processFolder, string folderPath, bool hasAlternateRoot, int folderDepth, DropboxUserExporter.ProcessDropboxItemDelegate processItemHandler, bool recursive, List<DropboxListFolder.ListFolderEntry> resultList, string pathRoot)
        {
            try
            {
                if (entry.SharingInfo != null && "folder".Equals(entry.Tag))
                {
                    var sharedFolderId = string.Empty;

                    if (entry.SharingInfo.SharedFolderId != null)
                    {
                        sharedFolderId = entry.SharingInfo.SharedFolderId;
                    }
                    else if (entry.SharingInfo.ParentSharedFolderId != null)
                    {
                        sharedFolderId = entry.SharingInfo.ParentSharedFolderId;
                    }

                    // pathRoot is offered only for team-space entries. GetSharedFolderMembers
                    // forwards it to the request only when its isTeamAdmin argument is true, and
                    // this call leaves that argument false.
                    GetSharedFolderMembers(sharedFolderId, entry, adminMemberId, (entry.IsTeamSpace == true) ? pathRoot : null);
                    var folderMetadata = GetFolderMetadata(sharedFolderId, adminMemberId, (entry.IsTeamSpace == true) ? pathRoot : null);
                    // Without metadata, both team-folder flags are set to false so they never keep
                    // stale values.
                    if (folderMetadata != null)
                    {
                        entry.IsInsideTeamFolder = folderMetadata.IsInsideTeamFolder;
                        entry.IsTeamFolder = folderMetadata.IsTeamFolder;
                    }
                    else
                    {
                        entry.IsInsideTeamFolder = false;
                        entry.IsTeamFolder = false;
                    }
                }
                else if ("file".Equals(entry.Tag) && entry.HasExplicitSharedMembers)
                {
                    GetSharedFileMembers(entry, adminMemberId);
                }
            }
            catch (Exception err)
            {
                Logger.Warn(err, "failed getting content for {0} - [{1}]", entry != null ? entry.PathDisplay : "", err.Message);
                throw new DropboxExporterException("failed getting content for " + (entry != null ? entry.PathDisplay : "") + " - " + err.Message);
            }

            // The path is trimmed by folderDepth before processFolder runs, so the delegate sees
            // the shortened PathDisplay and PathLower. The full name below is built from
            // ParentPath and Name instead.
            if (processFolder != null && entry != null && "folder".Equals(entry.Tag))
            {
                UpdateFolderPath(entry, folderDepth);
                processFolder(entry);
            }

            // itemFound comes from processItemHandler. When no handler is given it stays true and
            // every entry is kept.
            var fullName = GetFullEntryName(entry.ParentPath, entry, processItemHandler, out var itemFound, folderDepth);

            // With an alternate root, the name is rebuilt under folderPath. For example,
            // folderPath "/export/a" and Name "b" give "/export/a/b", which becomes the listing
            // path for recursion.
            if (hasAlternateRoot)
            {
                fullName = folderPath + "/" + entry.Name;
            }

            if (itemFound)
            {
                resultList.Add(entry);
            }

            // Only folders the item delegate accepted are descended into, and folderDepth is
            // passed on unchanged. A rejected folder is skipped together with everything below it.
            if (entry.Tag == "folder" && itemFound && recursive)
            {
                resultList.AddRange(GetUsersFoldersFiles(entry.ParentPath, processItemHandler, processFolder, fullName, hasAlternateRoot, folderDepth, adminMemberId, isTeamSpace: entry.IsTeamSpace, pathRoot: pathRoot));
            }
        }

        /// <summary>
        /// Builds a "/"-rooted path from startPath and the item name. For files it also trims the
        /// path by the depth given in id, and it reports through itemFound whether processItem
        /// accepts the item (true when no delegate is given). For example, startPath "/" and Name
        /// "x" give "/x", startPath "docs" gives "/docs/x", and a null startPath gives "/x".
        /// </summary>
        private string GetFullEntryName(string startPath, DropboxListFolder.ListFolderEntry item, DropboxUserExporter.ProcessDropboxItemDelegate processItem, out bool itemFound, int id)
        {
            itemFound = true;

            var fullName = startPath;

            // Adds a separator only when startPath is non-empty and not the root itself, so "/"
            // plus "x" does not become "//x".
            if (!string.IsNullOrEmpty(fullName) && !startPath.Equals("/"))
            {
                fullName += "/";
            }

            fullName += item.Name;

            // Files are trimmed here, while folders are trimmed in ProcessItem, and only when a
            // processFolder delegate is given.
            if ("file".Equals(item.Tag))
            {
                UpdateFolderPath(item, id);
            }

            // Makes the result absolute when startPath was relative or empty.
            if (!fullName.StartsWith("/"))
            {
                fullName = "/" + fullName;
            }

            // The delegate runs after the file path has been trimmed, so it sees the shortened
            // path.
            if (processItem != null)
            {
                itemFound = processItem.Invoke(item);
            }

            return fullName;
        }

        /// <summary>
        /// Drops the first folderDepth segments of PathDisplay and stores the normalized remainder
        /// in both PathDisplay and a lowercase PathLower. For example, "/Team/Sales/q1.xlsx" with
        /// depth 1 keeps "Sales/q1.xlsx" before normalization.
        /// </summary>
        public void UpdateFolderPath(DropboxListFolder.ListFolderEntry entry, int folderDepth)
        {
            ThrowIf.Argument.IsNull(entry, "null object inside UpdateFolderPath");
            // Empty segments are removed, so leading, trailing or doubled slashes do not count
            // toward folderDepth. A null PathDisplay gives an empty list.
            var parts = entry.PathDisplay?.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList() ?? new List<string>(0);
            // RemoveRange throws ArgumentException when folderDepth exceeds the number of
            // segments, and ArgumentOutOfRangeException when it is negative. With a null path,
            // only a depth of 0 succeeds.
            parts.RemoveRange(0, folderDepth);
            var path = ListingHelpers.NormalizePath(string.Join("/", parts));
            entry.PathDisplay = path;
            // PathLower is rebuilt from the trimmed display path, so both fields always describe
            // the same trimmed location.
            entry.PathLower = path.ToLower();
        }

        /// <summary>
        /// This method call the endpoint list_folder_members to get members of a shared folder.
        /// </summary>
        /// <param name="sharedFolderId">Id of the shared folder.</param>
        /// <param name="entry">Folder entry to be analyzed.</param>
        /// <param name="adminMemberId">Member responsible to manage the access to the resources.</param>
        private void GetSharedFolderMembers(string sharedFolderId, DropboxListFolder.ListFolderEntry entry, string adminMemberId, string pathRoot = null, bool isTeamAdmin = false)
        {
            // Replaces the entry's groups, invitees and users with the full member list of the
            // shared folder, gathered page by page. User emails are filled in through
            // FindUserEmail. An error on any page stops paging but keeps the members collected so
            // far. pathRoot reaches the request only when isTeamAdmin is true.
            try
            {
                var url = MessageTexts.GetNoteWithFlagSuffix(false);

                var continueProcess = true;
                var parameterCursor = new CursorResponse();

                // The lists are reset before paging, so calling this again for the same entry does
                // not duplicate members.
                entry.Groups = new List<DropboxListMembers.GroupDetail>();
                entry.Invitees = new List<DropboxListMembers.InviteeDetail>();
                entry.Users = new List<DropboxListMembers.UserDetail>();

                while (continueProcess)
                {
                    try
                    {
                        var additionalHeader = string.Empty;
                        if (!string.IsNullOrEmpty(parameterCursor.Cursor))
                        {
                            additionalHeader = JsonConvert.SerializeObject(parameterCursor, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                            url = MessageTexts.GetNoteWithFlagSuffix(true);
                        }
                        else
                        {
                            var sharedFolderIdParameters = new ShareFolderActionsRequest() { SharedFolderId = sharedFolderId };
                            additionalHeader = JsonConvert.SerializeObject(sharedFolderIdParameters, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                        }

                        var jsonResult = RetryExecuter.Execute(() => _request.PostRequest(
                        url,
                        additionalHeader,
                        this._userTeamMemberId,
                        DropboxRequest.RequestMethod.Post,
                        adminMemberId,
                        isTeamAdmin ? pathRoot : null),
                        "executingGetFolderShareMembers");

                        // A null raw reply ends paging quietly, and the entry keeps whatever
                        // earlier pages added.
                        if (jsonResult == null)
                        {
                            Logger.Warn("GetSharedFolderMembers got no members for shared folder [{0}]", entry.PathDisplay);
                            break;
                        }

                        var result = JsonConvert.DeserializeObject<DropboxListMembers>(jsonResult);

                        entry.Groups.AddRange(result.Groups);
                        entry.Invitees.AddRange(result.Invitees);

                        // Emails are resolved before the users are stored, so the entry receives
                        // users whose MemberEmail is already set where a lookup succeeded. A null
                        // id is passed as FindUserEmail's last argument.
                        FindUserEmail(result.Users, null);

                        entry.Users.AddRange(result.Users);

                        parameterCursor.Cursor = result.Cursor;
                        if (parameterCursor.Cursor == null)
                        {
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        // Page-level errors are swallowed after logging, so callers such as
                        // ProcessItem still get a partly filled entry rather than an exception.
                        Logger.Warn(e, "GetSharedFolderMembers failed to get shared folder [{0}] - [{1}]", entry.PathDisplay, e.Message);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Warn(e, "GetSharedFolderMembers failed to get shared folder [{0}] - [{1}]", entry.PathDisplay, e.Message);
                // Only failures outside the paging loop reach this catch, and they are rethrown.
                throw;
            }
        }

        /// <summary>
        /// This method call the endpoint list_file_members to get members of a shared file.
        /// </summary>
        /// <param name="entry">File entry to be analyzed.</param>
        /// <param name="adminMemberId">Member responsible to manage the access to the resources.</param>
        private void GetSharedFileMembers(DropboxListFolder.ListFolderEntry entry, string adminMemberId, string pathRoot = null, bool isTeamAdmin = false)
        {
            // Works like GetSharedFolderMembers but looks up members by the file's Id, 300 per
            // page, with inherited members included. Unlike the folder version, its outer catch
            // only logs, so no exception from this method reaches the caller.
            try
            {
                var url = MessageTexts.GetWarningWithFlagSuffix(false);

                var continueProcess = true;
                var parameterCursor = new CursorResponse();

                entry.Groups = new List<DropboxListMembers.GroupDetail>();
                entry.Invitees = new List<DropboxListMembers.InviteeDetail>();
                entry.Users = new List<DropboxListMembers.UserDetail>();

                while (continueProcess)
                {
                    try
                    {
                        // Rebuilt on every pass, but it is serialized only on the first page.
                        // Later pages send the cursor body instead.
                        FileSharedMembersParameters parameters = new FileSharedMembersParameters { File = entry.Id, IncludeInherited = true, Limit = 300 };

                        var additionalHeader = string.Empty;
                        if (!string.IsNullOrEmpty(parameterCursor.Cursor))
                        {
                            additionalHeader = JsonConvert.SerializeObject(parameterCursor, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                            url = MessageTexts.GetWarningWithFlagSuffix(true);
                        }
                        else
                        {
                            additionalHeader = JsonConvert.SerializeObject(parameters, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                        }

                        // When the admin id equals _userTeamMemberId, null is sent in its place.
                        // For example, both "X" gives null, while admin "Y" with user "X" sends
                        // "Y".
                        string impersonateUser = adminMemberId == this._userTeamMemberId ? null : adminMemberId;

                        var result = JsonConvert.DeserializeObject<DropboxListMembers>(RetryExecuter.Execute(() => _request.PostRequest(
                        url,
                        additionalHeader,
                        this._userTeamMemberId,
                        DropboxRequest.RequestMethod.Post,
                        impersonateUser,
                        isTeamAdmin ? pathRoot : null),
                        "executingGetFileShareMembers"));

                        // The deserialized result is used without a null check. A null result
                        // raises an exception here, which the inner catch logs before ending
                        // paging.
                        entry.Groups.AddRange(result.Groups);
                        entry.Invitees.AddRange(result.Invitees);

                        FindUserEmail(result.Users, null);
                        entry.Users.AddRange(result.Users);

                        parameterCursor.Cursor = result.Cursor;
                        if (parameterCursor.Cursor == null)
                        {
                            break;
                        }
                    }
                    catch (Exception err)
                    {
                        Logger.Warn(err, "GetSharedFileMembers failed to get shared folder [{0}] - [{1}]", entry.PathDisplay, err.Message);
                        break;
                    }
                }
            }
            catch (Exception err)
            {
                // Logged and swallowed, so a file whose members cannot be read is still listed,
                // with empty or partial member lists.
                Logger.Warn(err, "GetSharedFileMembers failed to get shared folder [{0}] - [{1}]", entry.PathDisplay, err.Message);
            }
        }

        /// <summary>
        /// Fills MemberEmail on each user. Users outside the team whose account id is not yet
        /// cached get one lookup, and the returned email (possibly null) is cached by account id.
        /// All other users, including same-team users, take the email from the cache when one
        /// exists and are otherwise left unchanged.
        /// </summary>
        private void FindUserEmail(IList<DropboxListMembers.UserDetail> items, string userTeamMemberId)
        {
            foreach (var currentUserDetail in items)
            {
                if (currentUserDetail.User != null)
                {
                    // The cache check and the later insert are separate locks. Two threads can
                    // therefore look up the same account at once, and the ContainsKey test at the
                    // insert keeps whichever email arrived first.
                    if (!currentUserDetail.User.SameTeam && !string.IsNullOrEmpty(currentUserDetail.User.AccountId) && !IsAccountCached(currentUserDetail.User.AccountId))
                    {
                        var url = MessageTexts.GetDetailText();
                        var parameterCursor = new AccountReference { AccountId = currentUserDetail.User.AccountId };
                        var additionalHeader = JsonConvert.SerializeObject(parameterCursor, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                        var result = JsonConvert.DeserializeObject<AccountInfo>(RetryExecuter.Execute(() => _request.PostRequest(
                            url,
                            additionalHeader,
                            this._userTeamMemberId,
                            DropboxRequest.RequestMethod.Post,
                            userTeamMemberId),
                            "executingSharedFolderFindUser"));

                        // MemberEmail is set only when the lookup returned an email. A null email
                        // is still cached, so the account is not queried again.
                        if (result != null && result.Email != null)
                        {
                            currentUserDetail.User.MemberEmail = result.Email;
                        }

                        // Locked because EnvironmentScan reaches this method from parallel entry
                        // processing, and Dictionary is not safe for concurrent writes.
                        lock (cacheUserAccount)
                        {
                            if (!cacheUserAccount.ContainsKey(currentUserDetail.User.AccountId))
                            {
                                cacheUserAccount.Add(currentUserDetail.User.AccountId, result.Email);
                            }
                        }
                    }
                    else
                    {
                        // Cache reads take the same lock as writes. An account id that is empty or
                        // not cached leaves MemberEmail as it was.
                        lock (cacheUserAccount)
                        {
                            if (!string.IsNullOrEmpty(currentUserDetail.User.AccountId) && cacheUserAccount.ContainsKey(currentUserDetail.User.AccountId))
                            {
                                currentUserDetail.User.MemberEmail = cacheUserAccount[currentUserDetail.User.AccountId];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports whether an account id is already in the email cache, reading it under the same
        /// lock used for writes.
        /// </summary>
        private bool IsAccountCached(string accountId)
        {
            lock (cacheUserAccount)
            {
                return cacheUserAccount.ContainsKey(accountId);
            }
        }

        /// <summary>
        /// Fetches one entry's metadata for the normalized path, forwarding the admin id and
        /// pathRoot. It then fills in the sharing members of a shared folder or of an explicitly
        /// shared file, as allowed by the two flags. Unlike ProcessItem, it does not set the
        /// team-folder flags.
        /// </summary>
        public DropboxListFolder.ListFolderEntry GetMetadata(string path, bool getSharedFolderMembers = true, bool getSharedFileMembers = true, string adminTeamMemberId = null, string pathRoot = null, string rootPath = null)
        {
            try
            {
                var url = MessageTexts.GetSummaryText();
                var parameterCursor = new PathMediaRequest { IncludeHasExplicitSharedMembers = true, IncludeMediaInfo = true, Path = ListingHelpers.NormalizePath(path) };
                var additionalHeader = JsonConvert.SerializeObject(parameterCursor, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                var result = JsonConvert.DeserializeObject<DropboxListFolder.ListFolderEntry>(RetryExecuter.Execute(() => _request.PostRequest(
                    url,
                    additionalHeader,
                    this._userTeamMemberId,
                    DropboxRequest.RequestMethod.Post,
                    adminTeamMemberId,
                    pathRoot), "executingGetMetadata"));

                // A folder's own shared id is preferred over its parent's. An empty id is passed
                // when the sharing info carries neither.
                if (result.SharingInfo != null && "folder".Equals(result.Tag) && getSharedFolderMembers)
                {
                    var sharedFolderId = string.Empty;

                    if (result.SharingInfo.SharedFolderId != null)
                    {
                        sharedFolderId = result.SharingInfo.SharedFolderId;
                    }
                    else if (result.SharingInfo.ParentSharedFolderId != null)
                    {
                        sharedFolderId = result.SharingInfo.ParentSharedFolderId;
                    }

                    GetSharedFolderMembers(sharedFolderId, result, adminTeamMemberId);
                }
                else if ("file".Equals(result.Tag) && result.HasExplicitSharedMembers && getSharedFileMembers)
                {
                    GetSharedFileMembers(result, adminTeamMemberId);
                }

                return result;
            }
            catch (DropboxNotFoundException)
            {
                // Turns the not-found case into a DropboxExporterException that names the
                // requested path. This exception is not logged here.
                throw new DropboxExporterException(string.Format("The item [{0}] could not be found", path));
            }
            catch (Exception e)
            {
                // Any other failure is logged and rethrown unchanged.
                Logger.Warn(e, "Exception on GetMetadata {0}", e.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns the current account's root info as seen with the admin id, or null without
        /// making a request when no admin id is given. Request or parse failures are logged and
        /// rethrown.
        /// </summary>
        public DropboxCurrentUserAccount.RootInfo GetCurrentUserRootData(string adminMemberId)
        {
            if (string.IsNullOrEmpty(adminMemberId))
            {
                return null;
            }

            try
            {
                DropboxRequest.RequestMethod requestMethod = DropboxRequest.RequestMethod.Post;
                string url = MessageTexts.GetStatusText();
                // Serializing default yields the JSON text "null", which is sent as the request
                // body.
                string param = JsonConvert.SerializeObject(default, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                var jsonResult = RetryExecuter.Execute(() => _request.PostRequest(url, param, this._userTeamMemberId, requestMethod, adminMemberId), "executingGetCurrentUserRootData");
                // The null-conditional access returns null when the reply deserializes to null
                // instead of throwing.
                return JsonConvert.DeserializeObject<DropboxCurrentUserAccount.Root>(jsonResult)?.RootInfo;
            }
            catch (Exception err)
            {
                Logger.Warn(err, "Exception on {0}", err.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns a new list without the entries IsIndividualFolder flags. A null input returns
        /// null. Missing root info or a null name list returns the input list itself, unfiltered.
        /// </summary>
        private IList<DropboxListFolder.ListFolderEntry> AddTeamFolders(IList<DropboxListFolder.ListFolderEntry> items)
        {
            if (items == null)
            {
                return null;
            }

            // Without root info there is no namespace id to compare against, so nothing is
            // filtered.
            if (_currentAccountRootInfo == null)
            {
                return items;
            }

            if (_teamMemberNames == null)
            {
                return items;
            }

            var result = new List<DropboxListFolder.ListFolderEntry>();
            foreach (var item in items)
            {
                if (!IsIndividualFolder(item))
                {
                    result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// An entry counts as an individual folder only when its name is in _teamMemberNames and
        /// its ParentSharedFolderId equals the account's root namespace id. For example, with names
        /// ["Member A"], an entry "Member A" whose parent id equals root_namespace_id returns true
        /// and is dropped from the root listing.
        /// </summary>
        private bool IsIndividualFolder(DropboxListFolder.ListFolderEntry item)
        {
            if (_teamMemberNames.Contains(item.Name) && item.SharingInfo.ParentSharedFolderId.Equals(_currentAccountRootInfo.root_namespace_id))
            {
                return true;
            }

            return false;
        }
    }
}
