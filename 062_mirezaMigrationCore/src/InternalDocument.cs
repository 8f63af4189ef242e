/*
 * Describes one migrated file or folder as a persistable record: identity and naming, parent
 * folders, ownership, ACLs, content hashes, target-side file details, comments, metadata and retry
 * state. Most fields start with a non-null default. Three static helpers prepare values before
 * they are stored. SetFolderNames prefixes folder names with a top-level folder,
 * SetParentFolderIds swaps the root parent for a generated top-level folder id, and
 * GetOriginalLocation picks the path to use for cloud storage imports. ToString serializes the
 * whole object to JSON and leaves out the raw file bytes.
 */
using mireza.Common;
using Newtonsoft.Json;
using Pri.LongPath;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Core
{
    public class InternalDocument : InternalBase, IContainsAcls, IFailedItemRetry
    {
        /// <summary>
        /// Constant folder ids. ROOT_FOLDER is the parent id that SetParentFolderIds looks for and
        /// replaces, and it is also the starting value of AppointmentAttachmentFolderId.
        /// </summary>
        public const string TopLevelFolderId = "%%__TOP_LEVEL_FOLDER__%%";
        public const string GoogleTeamTopLevelFolderId = "%%__GOOGLE_TEAM_TOP_LEVEL_FOLDER__%%";
        public const string GoogleAppointmentAttachmentsFolder = "%_GAAF_%";
        public const string OrphanFolderId = "%_ORPHAN_FOLDER_%";
        public const string ROOT_FOLDER = "root";

        /// <summary>
        /// Passes configuration, user id and an optional database accessor to the base; all
        /// document fields keep the defaults set by their initializers.
        /// </summary>
        public InternalDocument(Configuration configuration, string userId, mireza.Common.IDbAccess dbAccess = null) : base(configuration, userId, dbAccess)
        {
        }

        /// <summary>
        /// Builds an instance without configuration or user id, as Json.NET deserialization can do;
        /// fields still take their initializer defaults.
        /// </summary>
        public InternalDocument()
        {
        }

        #region Properties

        private string _id;
        /// <summary>
        /// Id is the member marked as primary key, with duplicates not ignored; the accessors do no
        /// validation, so a null id can be assigned.
        /// </summary>
        [PrimaryKey(true, ignoreDuplicates: false)]
        public override string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        private string _title = String.Empty;
        public string Title { get { return _title; } set { _title = value; } }

        private string _description = String.Empty;
        public string Description { get { return _description; } set { _description = value; } }

        private string _fileName = String.Empty;
        public string FileName { get { return _fileName; } set { _fileName = value; } }

        /// <summary>
        /// Starts as an empty list. SetParentFolderIds needs a non-null list because it reads Count
        /// and edits the list in place.
        /// </summary>
        private List<string> _parentFolders = new List<string>();

        /// <summary>
        /// List of the parent folders the document belongs to besides the root Folder
        /// </summary>
        public List<string> ParentFolders { get { return _parentFolders; } set { _parentFolders = value; } }

        private string _ownerEmail = String.Empty;
        public string OwnerEmail { get { return _ownerEmail; } set { _ownerEmail = value; } }

        /// <summary>
        /// Legacy; still used by Google documents
        /// </summary>
        private List<string> _folderNames = new List<string>();

        /// <summary>
        /// Starts empty; SetFolderNames returns either a new prefixed list for values like this or
        /// the input unchanged.
        /// </summary>
        public List<string> FolderNames { get { return _folderNames; } set { _folderNames = value; } }

        /// <summary>
        /// Marked JsonIgnore on both the field and the property, so the raw content does not appear
        /// in ToString output. FileSize is stored separately and is not derived from these bytes.
        /// </summary>
        [JsonIgnore]
        private byte[] _fileBytes;
        [JsonIgnore]
        public byte[] FileBytes { get => _fileBytes; set => _fileBytes = value; }

        private long _fileSize = 0;
        public long FileSize { get => _fileSize; set => _fileSize = value; }

        private string _originalLocation = String.Empty;
        public string OriginalLocation { get { return _originalLocation; } set { _originalLocation = value; } }

        private List<string> _previousOriginalLocations = new List<string>();
        public List<string> PreviousOriginalLocations { get { return _previousOriginalLocations; } set { _previousOriginalLocations = value; } }

        private string _originalUriLocation = String.Empty;
        public string OriginalUriLocation { get { return _originalUriLocation; } set { _originalUriLocation = value; } }

        private string _aclUri = String.Empty;
        public string AclUri { get { return _aclUri; } set { _aclUri = value; } }

        private string _uri = String.Empty;
        public string Uri { get { return _uri; } set { _uri = value; } }

        private bool _isOwnDomain;
        public bool IsOwnDomain { get { return _isOwnDomain; } set { _isOwnDomain = value; } }

        private bool _isOwnDocument;
        public bool IsOwnDocument { get { return _isOwnDocument; } set { _isOwnDocument = value; } }

        private bool _isGoogleDocument;
        public bool IsGoogleDocument { get { return _isGoogleDocument; } set { _isGoogleDocument = value; } }

        private bool _isSharePointLibrary;
        public bool IsSharePointLibrary { get { return _isSharePointLibrary; } set { _isSharePointLibrary = value; } }

        private bool _isStarred = false;
        public bool IsStarred { get { return _isStarred; } set { _isStarred = value; } }

        private bool _isPresentation = false;
        public bool IsPresentation { get { return _isPresentation; } set { _isPresentation = value; } }

        private bool _isRestricted = false;
        public bool IsRestricted { get { return _isRestricted; } set { _isRestricted = value; } }

        private List<AclItem> _aclList = new List<AclItem>();
        public List<AclItem> AclList { get { return _aclList; } set { _aclList = value; } }

        private string _mimeType = string.Empty;
        public string MimeType { get { return _mimeType; } set { _mimeType = value; } }

        private bool _isFolder = false;
        public bool IsFolder { get { return _isFolder; } set { _isFolder = value; } }

        /// <summary>
        /// Created and LastModified default to DateTimeUtility.EpochTime rather than
        /// DateTime.MinValue, so a date that was never set reads as that epoch value.
        /// </summary>
        private DateTime _lastModified = DateTimeUtility.EpochTime;
        public DateTime LastModified { get { return _lastModified; } set { _lastModified = value; } }

        private string _lastModifiedBy = string.Empty;
        public string LastModifiedBy { get { return _lastModifiedBy; } set { _lastModifiedBy = value; } }

        private DateTime _created = DateTimeUtility.EpochTime;
        public DateTime Created { get { return _created; } set { _created = value; } }

        private string _createdBy = string.Empty;
        public string CreatedBy { get { return _createdBy; } set { _createdBy = value; } }

        private bool _writersCanInvite = false;
        public bool WritersCanInvite { get { return _writersCanInvite; } set { _writersCanInvite = value; } }

        /// <summary>
        /// Has no initializer, so StreamType starts at the zero value of DocumentLocationType until
        /// it is set.
        /// </summary>
        private DocumentLocationType _streamType;

        public DocumentLocationType StreamType { get { return _streamType; } set { _streamType = value; } }

        private string _streamLocation = string.Empty;
        public string StreamLocation { get { return _streamLocation; } set { _streamLocation = value; } }

        private bool _isTeamDriveItem = false;
        public bool IsTeamDriveItem { get { return _isTeamDriveItem; } set { _isTeamDriveItem = value; } }

        private List<SharePointDocumentLibrary> _sharePointDocLibraryTitle = new List<SharePointDocumentLibrary>();
        public List<SharePointDocumentLibrary> SharePointDocumentLibraryTitle { get { return _sharePointDocLibraryTitle; } set { _sharePointDocLibraryTitle = value; } }

        private string _extension = string.Empty;
        public string Extension { get { return _extension; } set { _extension = value; } }

        private List<string> _unknownPermissionIds = new List<string>();
        public List<string> UnknownPermissionIds { get { return _unknownPermissionIds; } set { _unknownPermissionIds = value; } }

        private bool _forceRemigration = false;
        public bool ForceRemigration { get { return _forceRemigration; } set { _forceRemigration = value; } }

        private bool _isOneNoteNotebook = false;
        public bool IsOneNoteNotebook { get { return _isOneNoteNotebook; } set { _isOneNoteNotebook = value; } }

        private string _hash = String.Empty;
        public string Hash { get { return _hash; } set { _hash = value; } }

        private List<DocumentComment> _comments = new List<DocumentComment>();

        public List<DocumentComment> Comments { get { return _comments; } set { _comments = value; } }

        private string _sourceContentHash = string.Empty;

        /// <summary>
        /// The content hash of the source file that is not transformed (unless Exchange). Not to be confused with Hash, which can potentially be transformed.
        /// </summary>
        public string SourceContentHash { get { return _sourceContentHash; } set { _sourceContentHash = value; } }

        /// <summary>
        /// The expected destination content hash on target, assumes that the destination hash may be modified by our service. Otherwise, use the Source Hash
        /// </summary>
        private string _destinationContentHash = string.Empty;
        public string DestinationContentHash { get { return _destinationContentHash; } set { _destinationContentHash = value; } }

        private string _cloudStorageObjectReference = string.Empty;
        public string CloudStorageObjectReference { get { return _cloudStorageObjectReference; } set { _cloudStorageObjectReference = value; } }

        private string _cloudStorageOriginalLocation = string.Empty;
        /// <summary>
        /// When using the cloud storage dropbox feature, track the original destination storage location which is replaced in the OriginalLocation.
        /// </summary>
        public string CloudStorageOriginalLocation { get { return _cloudStorageOriginalLocation; } set { _cloudStorageOriginalLocation = value; } }

        private string _targetFileId = string.Empty;
        public string TargetFileId { get { return _targetFileId; } set { _targetFileId = value; } }

        private string _targetFileMimeType = string.Empty;
        public string TargetFileMimeType { get { return _targetFileMimeType; } set { _targetFileMimeType = value; } }

        private string _targetFileHash = string.Empty;
        public string TargetFileHash { get { return _targetFileHash; } set { _targetFileHash = value; } }

        private bool _isTargetFileExternal = false;
        public bool IsTargetFileExternal { get { return _isTargetFileExternal; } set { _isTargetFileExternal = value; } }

        private bool _isDestinationFolderPath = false;

        /// <summary>
        /// Indicates that that Original location is inteded to create a path in 
        /// the destination if migrating to a folder-based system. 
        /// </summary>
        public bool IsDestinationFolderPath { get { return _isDestinationFolderPath; } set { _isDestinationFolderPath = value; } }

        private bool _isTopLevelFolder = false;

        /// <summary>
        /// Represents if this document is created as the cannonical top-level destination folder.
        /// </summary>
        public bool IsTopLevelFolder { get { return _isTopLevelFolder; } set { _isTopLevelFolder = value; } }

        private bool _isOrphaned;
        public bool IsOrphaned { get { return _isOrphaned; } set { _isOrphaned = value; } }

        /// <summary>
        /// Defaults to ROOT_FOLDER, so this folder id reads as the root until another id is
        /// assigned.
        /// </summary>
        private string _appointmentAttachmentFolderId = ROOT_FOLDER;
        public string AppointmentAttachmentFolderId { get { return _appointmentAttachmentFolderId; } set { _appointmentAttachmentFolderId = value; } }

        private Dictionary<string, object> _metadata = new Dictionary<string, object>();
        public Dictionary<string, object> Metadata { get => _metadata; set => _metadata = value; }

        /// <summary>
        /// Provides connected systems w/ ability to throttle the migration retry
        /// </summary>
        private FailedItemRetry _failedItemRetry;
        public FailedItemRetry FailedItemRetry { get => _failedItemRetry; set => _failedItemRetry = value; }

        private bool _incrementItemStats = true;
        /// <summary>
        /// As part of the old throttling-upload mechanism; this prevented the item stats from being
        /// incremented if an item has been segmented into multiple documents.
        /// </summary>
        public bool IncrementItemStats { get => _incrementItemStats; set => _incrementItemStats = value; }

        /// <summary>
        /// Represents a special case of when a user's aggregate set of acls for all
        /// folders and sub-folders and all items does not permit that user from viewing
        /// items that were originally visible because that user was explicity added to a single acl.<br/>
        /// The value is true when the aggregate acl does not contain an acl entry which
        /// contains an acl that was explictly added.
        /// </summary>
        private bool _aclChangedItemSpecific;
        public bool AclChangedItemSpecific { get => _aclChangedItemSpecific; set => _aclChangedItemSpecific = value; }

        private string _initializationVector = string.Empty;
        public string InitializationVector { get => _initializationVector; set => _initializationVector = value; }

        private string _parentFileId = string.Empty;
        public string ParentFileId { get => _parentFileId; set => _parentFileId = value; }

        private string _checkInComment = string.Empty;
        public string CheckInComment { get => _checkInComment; set => _checkInComment = value; }

        /// <summary>
        /// Starts as a FileVersion built from two null arguments rather than as a null reference.
        /// </summary>
        private FileVersion _version = new FileVersion(null, null);
        public FileVersion Version { get => _version; set => _version = value; }

        #endregion Properties

        /// <summary>
        /// Serialize the entire InternalDocument into a string, 
        /// should be used sparingly and not every save.
        /// </summary>
        public override string ToString()
        {
            // Serializes the public properties, including ACLs, comments and metadata. FileBytes
            // is skipped because of its JsonIgnore, but large lists can still make the string
            // long.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// True only when MimeType exactly matches the Google Drive shortcut MIME type; the value
        /// is computed on each read and marked NotPersistable.
        /// </summary>
        [NotPersistable]
        public bool IsShortcut => this.MimeType == "application/vnd.google-apps.shortcut";

        /// <summary>
        /// Maps each folder name under the top-level folder resolved for the user. For example,
        /// with top-level folder T and names ["Docs/", ""], the result is [T + separator + "Docs",
        /// T].
        /// </summary>
        public static List<string> SetFolderNames(Configuration configuration, List<string> folderNames, UserConfiguration user)
        {
            // Returns folderNames untouched (the same list, possibly null) unless a SharePoint
            // top-level folder is configured, the list is not null and the user is not a Microsoft
            // Team.
            if (!String.IsNullOrEmpty(configuration.SharePointTopLevelFolder) && folderNames != null && user.ObjectType != UserType.MicrosoftTeam)
            {
                // The resolved name depends on both the configuration and the user passed in.
                string topLevelFolder = MessageLabelHelper.GetReplacedTopLevelFolder(configuration, user);

                // folderNames is known to be non-null here, so this branch catches an empty list,
                // which becomes a list holding only the top-level folder.
                if (folderNames.IsNullOrEmpty<string>())
                {
                    return new List<string>() { topLevelFolder };
                }

                // Builds a new list, so the caller's list is left as it was.
                List<string> newFolderNames = new List<string>();

                foreach (string folderName in folderNames)
                {
                    string tempFolderName;

                    // Null or empty entries map to the top-level folder itself, so the output
                    // keeps one entry for each input entry.
                    if (!String.IsNullOrEmpty(tempFolderName = folderName))
                    {
                        // Trailing slashes are trimmed before joining, so "Docs//" becomes "Docs";
                        // leading slashes are kept.
                        tempFolderName = topLevelFolder + MessageLabelHelper.FOLDERSEPARATER + tempFolderName.TrimEnd('/');
                        newFolderNames.Add(tempFolderName);
                    }
                    else
                    {
                        newFolderNames.Add(topLevelFolder);
                    }
                }

                return newFolderNames;
            }

            return folderNames;
        }

        /// <summary>
        /// Edits parentIds in place and returns the same list, so the caller's list changes too.
        /// Unlike SetFolderNames, it does not check the user type; the user is only passed on to
        /// FolderUtils.
        /// </summary>
        public static List<string> SetParentFolderIds(Configuration configuration, List<string> parentIds, UserConfiguration user)
        {
            // Does anything need doing - does this file meet the criteria?
            if (ShouldTransformParentIds(configuration, parentIds))
            {
                // Remove the existing ROOT.
                string[] ids = new string[] { ROOT_FOLDER };
                // Removes every exact "root" entry. An empty-string entry, which also triggers
                // this branch, stays in the list.
                parentIds.RemoveAll(id => ids.Contains(id));

                // Replace the Root.
                string topLevelFolder = FolderUtils.GenerateTopLevelFolderId(configuration, user);
                // The id is appended at the end, so ["root", "abc"] becomes ["abc", topId]. The
                // list is not checked for an existing copy of that id, so it can end up there
                // twice.
                parentIds.Add(topLevelFolder);
            }

            return parentIds;
        }

        /// <summary>
        /// True only when a SharePoint top-level folder is configured and the list is empty or
        /// holds "root" or an empty string. The first test short-circuits, so parentIds is read
        /// only when that folder is set, and a null list then throws.
        /// </summary>
        private static bool ShouldTransformParentIds(Configuration configuration, List<string> parentIds)
        {
            // Check the criteria.
            return !string.IsNullOrEmpty(configuration.SharePointTopLevelFolder) && (parentIds.Count == 0 || parentIds.Contains(ROOT_FOLDER) || parentIds.Contains(string.Empty));
        }

        /// <summary>
        /// Get the Original Location from a cloud storage dropbox relative path.
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="document"></param>
        /// <returns></returns>
        public static string GetOriginalLocation(Configuration configuration, InternalDocument document)
        {
            // Both arguments are checked first, so a null configuration or document fails before
            // any property is read.
            mireza.Common.ThrowIf.Argument.IsNull(configuration, "configuration");
            mireza.Common.ThrowIf.Argument.IsNull(document, "internalDocument");

            string path = document.OriginalLocation;

            // Outside cloud storage imports, OriginalLocation is returned. Inside one,
            // CloudStorageOriginalLocation is used only when it holds non-whitespace text;
            // otherwise the method falls back to OriginalLocation.
            if (configuration.IsCloudStorageImport())
            {
                if (!string.IsNullOrWhiteSpace(document.CloudStorageOriginalLocation))
                {
                    path = document.CloudStorageOriginalLocation;
                }
            }

            return path;
        }
    }
}
