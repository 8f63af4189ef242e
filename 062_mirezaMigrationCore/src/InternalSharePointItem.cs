/*
 * Carries one SharePoint item's metadata as field-backed properties over InternalBase: identity,
 * location, folder position, creation and modification details, ACLs and role assignments, sharing
 * settings, custom fields and file versions. Apart from the UserId override, which keeps its own
 * backing field, members only store and return values. ToString turns the whole object into a JSON
 * string. There is no logic tying the properties together, so whoever fills the object keeps
 * related fields (such as IsFolder and FileSize) consistent.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using mireza.Common;

namespace mireza.Migration.Core
{
    public class InternalSharePointItem : InternalBase
    {
        /// <summary>
        /// Backing field for the UserId override below. The getter and setter use only this field,
        /// never any storage in InternalBase.
        /// </summary>
        private string _userId;
        private string _uniqueId = string.Empty;
        private string _name = string.Empty;
        private string _title = string.Empty;
        private List<AclItem> _aclItems = new List<AclItem>();
        private string _serverRelativeUrl = string.Empty;
        private bool _isFolder;
        private bool _isOneNoteNotebook;
        private string _parentId = string.Empty;
        private long _fileSize;
        /// <summary>
        /// The two timestamps have no initialiser, so they read as DateTime.MinValue until they are
        /// set.
        /// </summary>
        private System.DateTime _lastModified;
        private string _lastModifiedBy = string.Empty;
        private System.DateTime _created;
        private string _createdBy = string.Empty;
        private DocumentLocationType _streamType;
        private string _hash = string.Empty;
        private string _folder = string.Empty;
        private string _streamLocation = string.Empty;
        /// <summary>
        /// Starts as a new empty library object rather than null, so its members can be read on a
        /// fresh item.
        /// </summary>
        private SharePointDocumentLibrary _libraryIdTitle = new SharePointDocumentLibrary();
        private string _originalUriLocation = string.Empty;
        private int _itemId;
        private bool _hasUniqueRoleAssignments;
        private List<SharePointRoleAssignment> _sharePointRoleAssignment = new List<SharePointRoleAssignment>();
        private int _checkOutType;
        /// <summary>
        /// Has no initialiser and stays null until it is assigned; its property is marked
        /// AllowNull(true) accordingly.
        /// </summary>
        private ObjectSharingSettings _objectSharingSettings;
        private int _folderDepth;
        private bool _isTopLevelFolder;
        private bool _isSharePointLibrary;
        private string _description = string.Empty;
        /// <summary>
        /// Values are typed as object, so any value stored here goes into ToString's JSON exactly
        /// as Json.NET serialises it.
        /// </summary>
        private Dictionary<string, object> _customFields = new Dictionary<string, object>();
        private List<FileVersionExport> _versions = new List<FileVersionExport>();
        private string _checkInComment = string.Empty;
        /// <summary>
        /// A default KeyValuePair, whose Key and Value are both null until a version is assigned.
        /// </summary>
        private KeyValuePair<string, string> _version;

        /// <summary>
        /// Parameterless constructor that calls InternalBase's default constructor, with no
        /// configuration or user id.
        /// </summary>
        public InternalSharePointItem() : base() 
        {
        }

        /// <summary>
        /// Forwards the configuration and user id to InternalBase, with null as the third argument.
        /// </summary>
        public InternalSharePointItem(Configuration configuration, string userId) : base(configuration, userId, null)
        {
        }

        /// <summary>
        /// Overrides the base UserId with this class's own backing field and marks it
        /// CreateIndex(false).
        /// </summary>
        [CreateIndex(false)]
        public override string UserId { get { return _userId; } set { _userId = value; } }

        [AllowNull(true)]
        public string UniqueId { get { return _uniqueId; } set { _uniqueId = value; } }

        [AllowNull(true)]
        public string Name { get { return _name; } set { _name = value; } }

        [AllowNull(true)]
        public string Title { get { return _title; } set { _title = value; } }

        public List<AclItem> AclItems { get { return _aclItems; } set { _aclItems = value; } }

        [AllowNull(true)]
        public string ServerRelativeUrl { get { return _serverRelativeUrl; } set { _serverRelativeUrl = value; } }

        public bool IsFolder { get { return _isFolder; } set { _isFolder = value; } }

        public bool IsOneNoteNotebook { get { return _isOneNoteNotebook; } set { _isOneNoteNotebook = value; } }

        [AllowNull(true)]
        public string ParentId { get { return _parentId; } set { _parentId = value; } }

        public long FileSize { get { return _fileSize; } set { _fileSize = value; } }

        public System.DateTime LastModified { get { return _lastModified; } set { _lastModified = value; } }

        [AllowNull(true)]
        public string LastModifiedBy { get { return _lastModifiedBy; } set { _lastModifiedBy = value; } }

        public System.DateTime Created { get { return _created; } set { _created = value; } }

        [AllowNull(true)]
        public string CreatedBy { get { return _createdBy; } set { _createdBy = value; } }

        public DocumentLocationType StreamType { get { return _streamType; } set { _streamType = value; } }

        [AllowNull(true)]
        public string Hash { get { return _hash; } set { _hash = value; } }

        [AllowNull(true)]
        public string Folder { get { return _folder; } set { _folder = value; } }

        [AllowNull(true)]
        public string StreamLocation { get { return _streamLocation; } set { _streamLocation = value; } }

        public SharePointDocumentLibrary LibraryIdTitle { get { return _libraryIdTitle; } set { _libraryIdTitle = value; } }

        [AllowNull(true)]
        public string OriginalUriLocation { get { return _originalUriLocation; } set { _originalUriLocation = value; } }

        public int ItemId { get { return _itemId; } set { _itemId = value; } }

        public bool HasUniqueRoleAssignments { get { return _hasUniqueRoleAssignments; } set { _hasUniqueRoleAssignments = value; } }

        public List<SharePointRoleAssignment> SharePointRoleAssignment { get { return _sharePointRoleAssignment; } set { _sharePointRoleAssignment = value; } }

        public int CheckOutType { get { return _checkOutType; } set { _checkOutType = value; } }

        [AllowNull(true)]
        public ObjectSharingSettings ObjectSharingSettings { get { return _objectSharingSettings; } set { _objectSharingSettings = value; } }

        public int FolderDepth { get { return _folderDepth; } set { _folderDepth = value; } }

        public bool IsTopLevelFolder { get { return _isTopLevelFolder; } set { _isTopLevelFolder = value; } }

        public bool IsSharePointLibrary { get { return _isSharePointLibrary; } set { _isSharePointLibrary = value; } }

        public string Description { get { return _description; } set { _description = value; } }

        public Dictionary<string, object> CustomFields { get { return _customFields; } set { _customFields = value; } }

        public List<FileVersionExport> Versions { get { return _versions; } set { _versions = value; } }

        public string CheckInComment { get { return _checkInComment; } set { _checkInComment = value; } }

        public KeyValuePair<string, string> Version { get { return _version; } set { _version = value; } }

        /// <summary>
        /// Serialises with Json.NET's default settings. Every public property is included, the
        /// inherited ones too, along with nested lists, custom fields and sharing settings, so the
        /// string can be long.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
