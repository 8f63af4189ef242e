using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Dropbox.Models.V2;
using Dropbox.Api.Common;
using Dropbox.Api.Files;
using Dropbox.Api.Team;
using Newtonsoft.Json;
using NLog;
using PathRoot = Dropbox.Api.Common.PathRoot.NamespaceId;

namespace mireza.Migration.Dropbox
{
    /// <summary>
    /// Dropbox Read Service.
    /// </summary>
    public partial class DropboxServiceReader : DropboxServiceBase, IDropboxServiceReader
    {
        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly Logger Log = LogManager.GetLogger("DropboxServiceReader");

        /// <summary>
        /// The admin team member identifier.
        /// </summary>
        private string _adminTeamMemberId;
        /// <summary>
        /// The is team owner.
        /// </summary>
        private bool _isTeamOwner;
        /// <summary>
        /// The writer.
        /// </summary>
        private readonly IDropboxServiceWriter _writer;
        /// <summary>
        /// The Web Request Helper
        /// </summary>
        private readonly WebRequestHelper _webRequestHelper;
        /// <summary>
        /// The temp file name
        /// </summary>
        private string _tempFileName;

        /// <summary>
        /// the list of members found by name
        /// </summary>
        private Dictionary<string, string> _teamUsers;
        /// <summary>
        /// Is this a account with TeamSpaces?
        /// </summary>
        private bool _isTeamSpaceAccount; 

        /// <summary>
        /// Initializes a new instance of the <see cref="DropboxServiceReader"/> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="dropboxServiceInitArgs"></param>
        public DropboxServiceReader(Configuration configuration, IDropboxServiceInitArgs dropboxServiceInitArgs) : base(configuration, dropboxServiceInitArgs)
        {
            _writer = new DropboxServiceFactory(configuration).CreateServiceWriter(dropboxServiceInitArgs);
            _webRequestHelper = new WebRequestHelper(_configuration);
        }

        /// <summary>
        /// Gets the temp users.
        /// </summary>
        /// <value>
        /// The temp users.
        /// </value>
        public Dictionary<string, string> TeamUsers
        {
            get { return _teamUsers; }
            set
            {
                _teamUsers = value;
            }
        }

        /// <summary>
        /// Gets the user team member identifier.
        /// </summary>
        /// <value>
        /// The user team member identifier.
        /// </value>
        public string UserTeamMemberId { get { return _userTeamMemberId; } }

        /// <summary>
        /// Gets the admin team member identifier.
        /// </summary>
        /// <value>
        /// The admin team member identifier.
        /// </value>
        public string AdminTeamMemberId => _adminTeamMemberId;

        /// <summary>
        /// Gets a value indicating whether this instance is team owner.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is team owner; otherwise, <c>false</c>.
        /// </value>
        public bool IsTeamOwner => _isTeamOwner;

        /// <summary>
        /// Gets the user team member profile.
        /// </summary>
        /// <value>
        /// The user team member profile.
        /// </value>
        public DropboxUserProfile.Profile UserTeamMemberProfile => _userTeamMemberProfile;

        /// <summary>
        /// Gets the current user root information.
        /// </summary>
        /// <value>
        /// The current user root information.
        /// </value>
        public DropboxCurrentUserAccount.RootInfo CurrentUserRootInfo => _currentAccountRootInfo;
        /// <summary>
        /// Determines if the account has TeamSpaces.
        /// </summary>
        /// <value>
        /// <c>true</c> if [is team space account]; otherwise, <c>false</c>.
        /// </value>
        public bool IsTeamSpaceAccount => _isTeamSpaceAccount;

        /// <summary>
        /// Gets the path root for the user team spaces
        /// </summary>
        /// <value>
        /// The Path Root that can be used to navigate the users TeamSpace folders and docs.
        /// </value>
        public string TeamSpacesPathRoot
        {
            get
            {
                // Returns null unless root info is loaded and the account uses team spaces, so
                // callers can pass the result straight through as an optional path root.
                if (_currentAccountRootInfo==null || !_isTeamSpaceAccount)
                {
                    return null;
                }
                // Builds a JSON path-root header value; with a root namespace id of 123 it reads
                // {".tag": "root", "root": "123"}.
                return $"{{\".tag\": \"root\", \"root\": \"{_currentAccountRootInfo?.root_namespace_id}\"}}";
            }
        }


        /// <summary>
        /// Gets the dropbox stream.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        /// <param name="tempFile"></param>
        /// <param name="retryCount">Number of times this operation has been retried</param>
        /// <returns>returns the stream</returns>
        public Stream GetDropboxStream(InternalDocument document, long from, long to, string tempFile, int retryCount = 0)
        {
            // Empty files return an empty stream without any request to the service.
            if (document.FileSize == 0)
            {
                return new MemoryStream();
            }
            // Files under 10 MB (10 * 1024 * 1024 = 10,485,760 bytes) are read without a temp
            // file; negative sizes keep the given temp file.
            if (document.FileSize > 0 && document.FileSize < 10 * 1024 * 1024)
            {
                tempFile = null;
            }
            var documentId = InternalDocument.GetOriginalLocation(_configuration, document);
            // Native online documents cannot be downloaded directly and are exported instead; the
            // export replaces size, hash, extension and names on the document.
            if (document.IsGoogleDocument)
            {
                DropboxClientArgs dropboxClientArgs;
           
                // Without team spaces the export runs as the user inside their member folder; with
                // team spaces it runs as the admin against the account's root namespace.
                if (!IsTeamSpaceAccount)
                {
                    dropboxClientArgs = new DropboxClientArgs(_userTeamMemberProfile.TeamMemberId, false);
                    dropboxClientArgs.PathRoot = new PathRoot(_userTeamMemberProfile.MemberFolderId);
                }
                else
                {
                    // TeamSpaces Path handling
                    dropboxClientArgs = new DropboxClientArgs(AdminTeamMemberId, true);
                    dropboxClientArgs.PathRoot = new PathRoot(_currentAccountRootInfo?.root_namespace_id);
                }

                var exportResult = _writer.Export(dropboxClientArgs,new ExportArg(documentId));
                // A missing export response is turned into an exporter exception rather than a
                // null dereference further down.
                if (exportResult?.Response == null)
                {
                    throw new DropboxExporterException("Unknown error from Dropbox exporting document");
                }
                // Convert.ToInt32 throws OverflowException for exported files of 2 GB or more.
                document.FileSize = Convert.ToInt32(exportResult.Response.FileMetadata.Size);
                document.SourceContentHash = exportResult.Response.ExportMetadata.ExportHash;
                document.Extension = exportResult.Response.FileMetadata.ExportInfo.ExportAs;
                document.FileName = exportResult.Response.ExportMetadata.Name;
                document.Title = exportResult.Response.ExportMetadata.Name;
                Log.Debug($"Document Id: {document.Id}, Size: {document.FileSize}, Hash: {document.SourceContentHash}, Export Type: {document.Extension}, FileName {document.FileName}");
                // The export content stream is disposed when this block ends, so the helper must
                // finish reading it before returning.
                using (var stream = exportResult.GetContentAsStreamAsync().Result)
                {
                    return _webRequestHelper.GetEncryptedHashStream( document, stream,tempFile);
                }
            }
            var fileInformation = new PathRequest() { Path = documentId };
            var sReadAddress = MessageTexts.GetHeaderText();
            var jsonArg = JsonConvert.SerializeObject(fileInformation,Formatting.None,new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            // Only files strictly over 10 MB take the chunked path; a file of exactly 10,485,760
            // bytes is read in one request.
            if (document.FileSize > 10 * 1024 * 1024)
            {
                var headers = new WebHeaderCollection();
                // The user header is sent only when no admin id is set; with an admin id the admin
                // header is sent instead.
                if (!String.IsNullOrEmpty(_userTeamMemberId) && string.IsNullOrEmpty(_adminTeamMemberId))
                {
                    // only do this if we are using the User Oauth flow, else if the Team Oauth Flow it will be the admin Id.
                    headers.Add(DropboxHeader.SelectUser, _userTeamMemberId);
                }
                if (!String.IsNullOrEmpty(_adminTeamMemberId))
                {
                    headers.Add(DropboxHeader.SelectAdmin, _adminTeamMemberId);
                }
                headers.Add(DropboxHeader.UserAgent, VersionHelper.GetUserAgent());
                headers.Add(DropboxHeader.ApiArg, jsonArg);

                new HttpWebRequestWrapperFactory();
                return RetryExecuter.Execute(() =>
                {
                    // Each retry gets a new temp file and hashing stream, so a failed attempt does
                    // not leave partial data in the next one.
                    tempFile = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName);
                    var crypto = new HashedResettableCryptoStreamWrapper(tempFile, FileHashUtils.GetType(_configuration.MigrationPlatform), FileHashUtils.GetImportType(_configuration));
                    return _request.GetDropboxFileStreamChunk(document, 10 * 1024 * 1024, crypto, new Uri(sReadAddress), headers);
                }, 
                "Google Drive Read Service couldn't get chunk", 
                (RetryErrorsData)null);
            }

            // Files from 1 byte up to 10 MB are read in one request using the given byte range and
            // temp file.
            return RetryExecuter.Execute(() =>
                _request.GetDropboxFileStream(
                    document,
                    sReadAddress,
                    @from,
                    to,
                    jsonArg,
                    _userTeamMemberId,
                    tempFile,
                    _adminTeamMemberId),
                "Google Drive Read Service couldn't get file",
                (RetryErrorsData)null);

        }

        /// <summary>
        /// Sets up the Dropbox service with an email address and Admin determination.
        /// </summary>
        /// <param name="email">The email.</param>
        public override void SetUp(string email)
        {
            // The public setup always passes false as the second argument.
            SetUp(email,false);    
        }

        /// <summary>
        /// Gets the folders user can access.
        /// </summary>
        /// <returns></returns>
        public List<DropboxSharedListFolder.SharedEntry> GetFoldersUserCanAccess()
        {
            try
            {
                List<DropboxSharedListFolder.SharedEntry> entries = new List<DropboxSharedListFolder.SharedEntry>();
                Log.Debug("Dropbox Read Service - getting entries of files");
                // The first request goes to the non-continue address with no body; once a cursor
                // is returned, later pages post the cursor to the continue address.
                var sSearchAddress = MessageTexts.GetHintWithFlagSuffix(false);
                var fileSearch = new CursorResponse();
                do
                {
                    string searchJson;

                    if (!string.IsNullOrEmpty(fileSearch.Cursor))
                    {
                        searchJson = JsonConvert.SerializeObject(fileSearch,Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                        sSearchAddress = MessageTexts.GetHintWithFlagSuffix(true);
                    }
                    else
                    {
                        searchJson = null;
                    }
                    string jsonResponse;
                    // For team-space accounts the admin id is left out and the team-space path
                    // root is sent instead.
                    if (_isTeamSpaceAccount)
                    {
                        jsonResponse = RetryExecuter.Execute(() =>
                            _request.PostRequest(sSearchAddress, searchJson, _userTeamMemberId, DropboxRequest.RequestMethod.Post, null, TeamSpacesPathRoot), "Failed to Get entries of files from Dropbox", (RetryErrorsData)null);
                    }
                    else
                    {
                        jsonResponse = RetryExecuter.Execute(() =>
                            _request.PostRequest(sSearchAddress, searchJson, _userTeamMemberId, DropboxRequest.RequestMethod.Post, _adminTeamMemberId, TeamSpacesPathRoot), "Failed to Get entries of files from Dropbox", (RetryErrorsData)null);
                    }
                    var searchList = JsonConvert.DeserializeObject<DropboxSharedListFolder>(jsonResponse);
                    entries.AddRange(searchList.Entries);
                    fileSearch.Cursor = searchList.Cursor;
                    Log.Debug($"Dropbox Read Service - Got {entries.Count} files, Next Cursor {searchList.Cursor}");
                } while (fileSearch.Cursor != null);
                Log.Debug($"Dropbox Read Service - Got total entries of {entries.Count} files");
                return entries;

            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Dropbox Read Service failed to get a list of files due to: {0}", ex.Message);
                // The failure is logged and rethrown unchanged so callers still see the original
                // exception.
                throw;
            }
        }

        /// <summary>
        /// Gets the file information.
        /// </summary>
        /// <param name="originalLocation"></param>
        /// <returns></returns>
        public DropboxListFolder.ListFolderEntry GetFileInformation(string originalLocation)
        {
            try
            {
                var sFileAddress = MessageTexts.GetSummaryText();
                var fileSearch = new PathMediaRequest() { IncludeHasExplicitSharedMembers = false, IncludeMediaInfo = false, Path = originalLocation };
                string fileJson = JsonConvert.SerializeObject(fileSearch, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                string jsonResponse;
                // The non-team-space branch sends no path root, unlike the listing call, which
                // passes TeamSpacesPathRoot, null in that case.
                if (_isTeamSpaceAccount)
                {
                    jsonResponse = RetryExecuter.Execute(() =>
                        _request.PostRequest(sFileAddress, fileJson, _userTeamMemberId, DropboxRequest.RequestMethod.Post, null, TeamSpacesPathRoot), "Failed to Get list of files from Dropbox", (RetryErrorsData)null);
                }
                else
                {
                    jsonResponse = RetryExecuter.Execute(() =>
                        _request.PostRequest(sFileAddress, fileJson, _userTeamMemberId, DropboxRequest.RequestMethod.Post, _adminTeamMemberId, null), "Failed to Get list of files from Dropbox", (RetryErrorsData)null);
                }

                var fileListFolderEntry = JsonConvert.DeserializeObject<DropboxListFolder.ListFolderEntry>(jsonResponse);
                return fileListFolderEntry;

            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Dropbox Read Service failed to get a list of files due to: {0}", ex.Message);
                throw;
            }
        }
        private bool NotYou(DropboxTeamMember.Member x)
        {
            // Throws NullReferenceException if the member has no profile or the profile has no
            // team member id.
            return !x.Profile.TeamMemberId.Equals(_userTeamMemberId);
        }
    }

}
