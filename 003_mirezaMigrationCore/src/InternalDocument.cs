/*
 * Describes one migrated file or folder as a flat record: titles, paths, parent ids, owner, ACL
 * entries, hashes, timestamps and storage location. Almost all of it is plain get/set pairs over
 * fields that start empty, false or at DateTimeUtility.EpochTime. Two static helpers rewrite
 * folder data when a SharePoint top-level folder is configured. SetFolderNames prefixes each
 * folder path with the replaced top-level folder, and SetParentFolderIds swaps the top-level
 * placeholder id for a per-user team placeholder. ToString turns the record into JSON, leaving out
 * the raw file bytes.
 */
using mireza.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace mireza.Migration.Core
{
    public class InternalDocument : InternalBase, IContainsAcls
    {
        /// <summary>
        /// Placeholder parent id for the top level. SetParentFolderIds removes every copy of it and
        /// appends a per-user id built from GoogleTeamTopLevelFolderId.
        /// </summary>
        public const string TopLevelFolderId = "%%__TOP_LEVEL_FOLDER__%%";
        public const string GoogleTeamTopLevelFolderId = "%%__GOOGLE_TEAM_TOP_LEVEL_FOLDER__%%";

        public const string ROOT_FOLDER = "root";

        public InternalDocument(Configuration configuration, string userId) : base(configuration, userId) { }

        public InternalDocument() { }

        private string _title = string.Empty;

        public string Title
        {
            get
            {
                return this._title;
            }
            set
            {
                this._title = value;
            }
        }

        private string _description = string.Empty;

        public string Description
        {
            get
            {
                return this._description;
            }
            set
            {
                this._description = value;
            }
        }

        private string _fileName = string.Empty;

        public string FileName
        {
            get
            {
                return this._fileName;
            }
            set
            {
                this._fileName = value;
            }
        }

        /// <summary>
        /// Backs ParentFolders despite its field name. The getter returns the live list, so callers
        /// who add or remove ids change this document directly, and SetParentFolderIds edits such a
        /// list in place.
        /// </summary>
        private List<string> _parentIds = new List<string>();

        public List<string> ParentFolders
        {
            get
            {
                return this._parentIds;
            }
            set
            {
                this._parentIds = value;
            }
        }

        private string _ownerEmail = string.Empty;

        public string OwnerEmail
        {
            get
            {
                return this._ownerEmail;
            }
            set
            {
                this._ownerEmail = value;
            }
        }

        /// <summary>
        /// Each entry is a folder path that SetFolderNames may rewrite under the configured
        /// top-level folder.
        /// </summary>
        private List<string> _folderNames = new List<string>();

        public List<string> FolderNames
        {
            get
            {
                return this._folderNames;
            }
            set
            {
                this._folderNames = value;
            }
        }

        /// <summary>
        /// Together with JsonIgnore on the property, this keeps the file content out of the JSON
        /// produced by ToString. FileSize is a separate field and still appears there.
        /// </summary>
        [JsonIgnore]
        private byte[] _fileBytes;

        [JsonIgnore]
        public byte[] FileBytes
        {
            get
            {
                return this._fileBytes;
            }
            set
            {
                this._fileBytes = value;
            }
        }

        private long _fileSize;

        public long FileSize
        {
            get
            {
                return this._fileSize;
            }
            set
            {
                this._fileSize = value;
            }
        }

        private string _originalLocation = string.Empty;

        public string OriginalLocation
        {
            get
            {
                return this._originalLocation;
            }
            set
            {
                this._originalLocation = value;
            }
        }

        private string _originalUriLocation = string.Empty;

        public string OriginalUriLocation
        {
            get
            {
                return this._originalUriLocation;
            }
            set
            {
                this._originalUriLocation = value;
            }
        }

        private string _aclUri = string.Empty;

        public string AclUri
        {
            get
            {
                return this._aclUri;
            }
            set
            {
                this._aclUri = value;
            }
        }

        private string _uri = string.Empty;

        public string Uri
        {
            get
            {
                return this._uri;
            }
            set
            {
                this._uri = value;
            }
        }

        private bool _isOwnDomain;

        public bool IsOwnDomain
        {
            get
            {
                return this._isOwnDomain;
            }
            set
            {
                this._isOwnDomain = value;
            }
        }

        private bool _isOwnDocument;

        public bool IsOwnDocument
        {
            get
            {
                return this._isOwnDocument;
            }
            set
            {
                this._isOwnDocument = value;
            }
        }

        private bool _isGoogleDocument;

        public bool IsGoogleDocument
        {
            get
            {
                return this._isGoogleDocument;
            }
            set
            {
                this._isGoogleDocument = value;
            }
        }

        private bool _isStarred;

        public bool IsStarred
        {
            get
            {
                return this._isStarred;
            }
            set
            {
                this._isStarred = value;
            }
        }

        private bool _isPresentation;

        public bool IsPresentation
        {
            get
            {
                return this._isPresentation;
            }
            set
            {
                this._isPresentation = value;
            }
        }

        private bool _isRestricted;

        public bool IsRestricted
        {
            get
            {
                return this._isRestricted;
            }
            set
            {
                this._isRestricted = value;
            }
        }

        /// <summary>
        /// List setters replace the whole reference without a null check, so assigning null makes
        /// later reads return null instead of an empty list.
        /// </summary>
        private List<AclItem> _aclList = new List<AclItem>();

        public List<AclItem> AclList
        {
            get
            {
                return this._aclList;
            }
            set
            {
                this._aclList = value;
            }
        }

        private string _mimeType = string.Empty;

        public string MimeType // should be an enum, but Google uses magic string values
        {
            get
            {
                return this._mimeType;
            }
            set
            {
                this._mimeType = value;
            }
        }

        private bool _isFolder;

        public bool IsFolder
        {
            get
            {
                return this._isFolder;
            }
            set
            {
                this._isFolder = value;
            }
        }

        /// <summary>
        /// Starts at DateTimeUtility.EpochTime rather than default(DateTime), so an unset
        /// modification time reads as that epoch value; Created below does the same.
        /// </summary>
        private DateTime _lastModified = DateTimeUtility.EpochTime;

        public DateTime LastModified
        {
            get
            {
                return this._lastModified;
            }
            set
            {
                this._lastModified = value;
            }
        }

        private string _lastModifiedBy = string.Empty;

        public string LastModifiedBy
        {
            get
            {
                return this._lastModifiedBy;
            }
            set
            {
                this._lastModifiedBy = value;
            }
        }

        private DateTime _created = DateTimeUtility.EpochTime;

        public DateTime Created
        {
            get
            {
                return this._created;
            }
            set
            {
                this._created = value;
            }
        }

        private string _createdBy = string.Empty;

        public string CreatedBy
        {
            get
            {
                return this._createdBy;
            }
            set
            {
                this._createdBy = value;
            }
        }

        private bool _writersCanInvite;

        public bool WritersCanInvite
        {
            get { return this._writersCanInvite; }
            set { this._writersCanInvite = value; }
        }

        /// <summary>
        /// Left unassigned, this holds the enum's zero value.
        /// </summary>
        private DocumentLocationType _streamType;

        public DocumentLocationType StreamType
        {
            get
            {
                return this._streamType;
            }
            set
            {
                this._streamType = value;
            }
        }

        private string _streamLocation = string.Empty;

        public string StreamLocation
        {
            get
            {
                return this._streamLocation;
            }
            set
            {
                this._streamLocation = value;
            }
        }

        private List<SharePointMetaData> _sharepointMeta = new List<SharePointMetaData>();

        public List<SharePointMetaData> SharePointMeta
        {
            get
            {
                return this._sharepointMeta;
            }
            set
            {
                this._sharepointMeta = value;
            }
        }

        private bool _isTeamDriveItem;

        public bool IsTeamDriveItem
        {
            get
            {
                return this._isTeamDriveItem;
            }
            set
            {
                this._isTeamDriveItem = value;
            }
        }

        private List<SharePointDocumentLibrary> _sharePointDocumentLibraryTitle = new List<SharePointDocumentLibrary>();

        public List<SharePointDocumentLibrary> SharePointDocumentLibraryTitle
        {
            get
            {
                return this._sharePointDocumentLibraryTitle;
            }
            set
            {
                this._sharePointDocumentLibraryTitle = value;
            }
        }

        private string _extension = string.Empty;

        public string Extension
        {
            get
            {
                return this._extension;
            }
            set
            {
                this._extension = value;
            }
        }

        private List<string> _unknownPermissionIds = new List<string>();

        public List<string> UnknownPermissionIds
        {
            get
            {
                return this._unknownPermissionIds;
            }
            set
            {
                this._unknownPermissionIds = value;
            }
        }

        private bool _forceRemigration;

        public bool ForceRemigration
        {
            get
            {
                return this._forceRemigration;
            }
            set
            {
                this._forceRemigration = value;
            }
        }

        private string _hash = string.Empty;

        public string Hash
        {
            get
            {
                return this._hash;
            }
            set
            {
                this._hash = value;
            }
        }

        private List<DocumentComment> _comments = new List<DocumentComment>();

        public List<DocumentComment> Comments
        {
            get
            {
                return this._comments;
            }
            set
            {
                this._comments = value;
            }
        }

        private string _sourceContentHash = string.Empty;
        public string SourceContentHash
        {
            get
            {
                return this._sourceContentHash;
            }
            set
            {
                this._sourceContentHash = value;
            }
        }

        private string _destinationContentHash = string.Empty;
        public string DestinationContentHash
        {
            get
            {
                return this._destinationContentHash;
            }
            set
            {
                this._destinationContentHash = value;
            }
        }

        /// <summary>
        /// The override only adds the PrimaryKey attribute; reads and writes go straight to the
        /// base's _id field.
        /// </summary>
        [PrimaryKey(true, false, false)]
        public override string Id
        {
            get
            {
                return this._id;
            }
            set
            {
                this._id = value;
            }
        }

        /// <summary>
        /// Serializes with Newtonsoft defaults, so FileBytes is omitted because of JsonIgnore while
        /// every list, flag and hash is written out.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Returns folder paths placed under the top-level folder, if and only if a SharePoint
        /// top-level folder is configured, folderNames is non-null and the user is not a
        /// MicrosoftTeam. Example with top-level folder "Top": ["Docs/", "", "A/B"] becomes
        /// ["Top/Docs", "Top", "Top/A/B"]. The input list itself is never modified.
        /// </summary>
        public static List<string> SetFolderNames(Configuration configuration, List<string> folderNames, UserConfiguration user)
        {
            // Because && short-circuits, user is only read after the first two checks pass. A null
            // user is therefore tolerated when no top-level folder is configured or folderNames is
            // null.
            if (!String.IsNullOrEmpty(configuration.SharePointTopLevelFolder) && folderNames != null && user.ObjectType!=UserType.MicrosoftTeam)
            {
                string topLevelFolder = MessageLabelHelper.GetReplacedTopLevelFolder(configuration, user);

                List < string > newFolderNames = new List<string>();
                foreach (string folderName in folderNames)
                {
                    if (!string.IsNullOrEmpty(folderName))
                    {
                        // TrimEnd removes every trailing slash, so "Docs//" and "Docs" both become
                        // topLevelFolder + "/Docs". Leading slashes stay, so "/Docs" yields a
                        // double slash.
                        var fileName = topLevelFolder + @"/" + folderName.TrimEnd('/');
                      newFolderNames.Add(fileName);
                    }
                    else
                    {
                        // A null or empty entry maps to the top-level folder itself, so the output
                        // keeps the same count and order as the input.
                        newFolderNames.Add(topLevelFolder);
                    }
                }

                return newFolderNames;
            }

            // In every case the rewrite is skipped, the caller gets back the very same list
            // instance, which is null when folderNames was null.
            return folderNames;
        }

        /// <summary>
        /// Changes the given list in place and returns that same instance, so the caller's list
        /// shows the change even if the return value is ignored. Nothing happens when no SharePoint
        /// top-level folder is configured.
        /// </summary>
        public static List<string> SetParentFolderIds(Configuration configuration, List<string> parentIds, string userId = null)
        {
            if (!String.IsNullOrEmpty(configuration.SharePointTopLevelFolder))
            {
                // Only a list that is empty or holds the placeholder is changed; a list of real
                // ids passes through untouched. parentIds must be non-null here because Count is
                // read first.
                if (parentIds.Count == 0 || parentIds.Contains(TopLevelFolderId))
                {
                    parentIds.RemoveAll(i => new[] { TopLevelFolderId }.Contains(i)); //in case we have mixed types in the list as conversion with "-" is not possible.
                    // With userId "u1", the list ["abc", TopLevelFolderId] becomes ["abc",
                    // GoogleTeamTopLevelFolderId + "_u1"], and an empty list gets just that one
                    // entry. A null userId concatenates as empty, so the id then ends in "_".
                    parentIds.Add(GoogleTeamTopLevelFolderId + "_" + userId);
                }
            }

            return parentIds;
        }
        
    }
}
