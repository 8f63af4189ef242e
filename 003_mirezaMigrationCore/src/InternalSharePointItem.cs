/*
 * Describes one SharePoint file or folder: unique id, title, URL, parent, size, timestamps and
 * authors, hash, folder and stream location, metadata, library list, ACL entries, role
 * assignments, checkout type, sharing settings and folder depth. Most strings and every list start
 * empty rather than null. ObjectSharingSettings starts null, and many string properties are marked
 * to allow null. UserId is overridden only to attach CreateIndex(false); it still reads and writes
 * the base's _userId. ToString serializes the whole object to JSON with Newtonsoft.Json.
 */
using System;
using System.Collections.Generic;

using mireza.Common;

namespace mireza.Migration.Core
{
  public class InternalSharePointItem : InternalBase
  {
    /// <summary>
    /// Leaves configuration and user id unset; the second constructor passes both to InternalBase.
    /// </summary>
    public InternalSharePointItem()
    {
    }
    public InternalSharePointItem(Configuration configuration, string userId)
      : base(configuration, userId)
    {
    }
    private string _uniqueId = string.Empty, _title= string.Empty;
    private List<AclItem> _acl = new List<AclItem>();
    private string _serverRelativeUrl= string.Empty;
    private bool _isFolder;
    private string _parentId = string.Empty;
    /// <summary>
    /// Held as a long, so sizes above int's limit of about 2 GiB fit.
    /// </summary>
    private long _size;
    private DateTime _lastModified;
    private string _lastModifiedBy = string.Empty;
    private DateTime _created;
    private string _createdBy= string.Empty;
    private DocumentLocationType _streamType;
    private List<SharePointMetaData> _metaData = new List<SharePointMetaData>();
    private string _hash= string.Empty;
    private string _folder= string.Empty;
    private string _originalLocationUri= string.Empty;
    private string _streamLocation = string.Empty;
    private List<SharePointDocumentLibrary> _libraryIdTitle = new List<SharePointDocumentLibrary>();
    private string _ownerAlias = string.Empty;
    private int _itemId;
    private bool _uniquePermissions;
    private List<SharePointRoleAssignment> _roleAssignments = new List<SharePointRoleAssignment>();
    private int _checkOutType;
    /// <summary>
    /// Starts null, unlike the list and most string fields.
    /// </summary>
    private ObjectSharingSettings _objectSharingSettings;
    private int _folderDepth;

    [CreateIndex(false)]
    public override string UserId { get => _userId; set => _userId = value; }

    [AllowNull(true)]
    public string UniqueId { get => _uniqueId; set => _uniqueId = value; }

    [AllowNull(true)]
    public string Title { get => _title; set => _title = value; }
    public List<AclItem> AclItems { get => _acl; set => _acl = value; }
    [AllowNull(true)]
    public string ServerRelativeUrl { get => _serverRelativeUrl; set => _serverRelativeUrl = value; }
    public bool IsFolder { get => _isFolder; set => _isFolder = value; }
    [AllowNull(true)]
    public string ParentId { get => _parentId; set => _parentId = value; }
    public long FileSize { get => _size; set => _size = value; }
    public DateTime LastModified { get => _lastModified; set => _lastModified = value; }
    [AllowNull(true)]
    public string LastModifiedBy { get => _lastModifiedBy; set => _lastModifiedBy = value; }
    public DateTime Created { get => _created; set => _created = value; }
    [AllowNull(true)]
    public string CreatedBy { get => _createdBy; set => _createdBy = value; }
    public DocumentLocationType StreamType { get => _streamType; set => _streamType = value; }
    public List<SharePointMetaData> SharePointMetaData { get => _metaData; set => _metaData = value; }
    [AllowNull(true)]
    public string Hash { get => _hash; set => _hash = value; }
    [AllowNull(true)]
    public string Folder { get => _folder; set => _folder = value; }
    [AllowNull(true)]
    public string StreamLocation { get => _streamLocation; set => _streamLocation = value;  }
    public List<SharePointDocumentLibrary> LibraryIdTitle { get => _libraryIdTitle; set => _libraryIdTitle = value; }
    [AllowNull(true)]
    public string OriginalUriLocation { get => _originalLocationUri; set => _originalLocationUri = value;  }
    public int ItemId { get => _itemId; set => _itemId = value; }
    /// <summary>
    /// Reads and writes _uniquePermissions.
    /// </summary>
    public bool HasUniqueRoleAssignments { get => _uniquePermissions; set => _uniquePermissions = value; }
    public List<SharePointRoleAssignment> SharePointRoleAssignment { get => _roleAssignments; set => _roleAssignments = value; }
    public int CheckOutType { get => _checkOutType; set => _checkOutType = value;  }
    [AllowNull(true)]
    public ObjectSharingSettings ObjectSharingSettings { get => _objectSharingSettings; set => _objectSharingSettings = value; }

    /// <summary>
    /// Starts at 0 until the caller sets a depth.
    /// </summary>
    public int FolderDepth { get => _folderDepth; set => _folderDepth = value; }

    public override string ToString()
    {
      // Serializes every public property, including the nested lists, so the string grows with
      // ACL, metadata and role assignment counts. A null ObjectSharingSettings appears as null.
      return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
  }
}
