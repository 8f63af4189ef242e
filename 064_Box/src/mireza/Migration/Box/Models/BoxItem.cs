using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace mireza.Migration.Box.Models
{
    /// <summary>
    /// Fields shared by files, folders and web links. Only deserialization fills the values; a
    /// field left out of the "fields" query stays null.
    /// </summary>
    public class BoxItem : BoxEntity
    {
        public const string FieldName = "name";
        public const string FieldDescription = "description";
        public const string FieldSize = "size";
        public const string FieldPathCollection = "path_collection";
        public const string FieldCreatedAt = "created_at";
        public const string FieldModifiedAt = "modified_at";
        public const string FieldOwnedBy = "owned_by";
        public const string FieldParent = "parent";
        public const string FieldSharedLink = "shared_link";
        public const string FieldEtag = "etag";
        public const string FieldSha1 = "sha1";

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "size")]
        public long? Size { get; set; }

        [JsonProperty(PropertyName = "etag")]
        public string ETag { get; set; }

        [JsonProperty(PropertyName = "sequence_id")]
        public string SequenceId { get; set; }

        /// <summary>File content hash; folders have none.</summary>
        [JsonProperty(PropertyName = "sha1")]
        public string Sha1 { get; set; }

        [JsonProperty(PropertyName = "path_collection")]
        public BoxCollection<BoxFolder> PathCollection { get; set; }

        [JsonProperty(PropertyName = "created_at")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty(PropertyName = "modified_at")]
        public DateTime? ModifiedAt { get; set; }

        [JsonProperty(PropertyName = "content_created_at")]
        public DateTime? ContentCreatedAt { get; set; }

        [JsonProperty(PropertyName = "content_modified_at")]
        public DateTime? ContentModifiedAt { get; set; }

        [JsonProperty(PropertyName = "created_by")]
        public BoxUser CreatedBy { get; set; }

        [JsonProperty(PropertyName = "modified_by")]
        public BoxUser ModifiedBy { get; set; }

        [JsonProperty(PropertyName = "owned_by")]
        public BoxUser OwnedBy { get; set; }

        [JsonProperty(PropertyName = "parent")]
        public BoxFolder Parent { get; set; }

        [JsonProperty(PropertyName = "item_status")]
        public string ItemStatus { get; set; }

        [JsonProperty(PropertyName = "shared_link")]
        public BoxSharedLink SharedLink { get; set; }

        [JsonProperty(PropertyName = "tags")]
        public string[] Tags { get; set; }

        [JsonProperty(PropertyName = "lock")]
        public BoxFileLock Lock { get; set; }

        /// <summary>
        /// The item's full path: "/" + the names in PathCollection (from the root "All Files" on)
        /// + "/" + Name. Just "/" + Name when the reply had no path collection.
        /// </summary>
        [JsonIgnore]
        public string BuiltPath
        {
            get
            {
                var parents = PathCollection?.Entries?.Where(e => e != null).Select(e => e.Name) ?? Enumerable.Empty<string>();
                return "/" + string.Join("/", parents.Concat(new[] { Name ?? string.Empty }));
            }
        }

        /// <summary>
        /// Set when the item is one of the user's favorites (not a Box field).
        /// </summary>
        [JsonIgnore]
        public bool Favorite { get; set; }
    }

    /// <summary>
    /// A folder; ItemCollection holds its first page of children when asked for.
    /// </summary>
    public class BoxFolder : BoxItem
    {
        public const string FieldItemCollection = "item_collection";
        public const string FieldHasCollaborations = "has_collaborations";

        [JsonProperty(PropertyName = "item_collection")]
        public BoxCollection<BoxItem> ItemCollection { get; set; }

        [JsonProperty(PropertyName = "has_collaborations")]
        public bool? HasCollaborations { get; set; }

        [JsonProperty(PropertyName = "folder_upload_email")]
        public BoxEmail FolderUploadEmail { get; set; }

        [JsonProperty(PropertyName = "sync_state")]
        public string SyncState { get; set; }

        [JsonProperty(PropertyName = "allowed_invitee_roles")]
        public List<string> AllowedInviteeRoles { get; set; }
    }

    /// <summary>
    /// A shared link of an item: its address and who may open it.
    /// </summary>
    public class BoxSharedLink
    {
        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; }

        [JsonProperty(PropertyName = "download_url")]
        public string DownloadUrl { get; set; }

        [JsonProperty(PropertyName = "access")]
        public string Access { get; set; }

        [JsonProperty(PropertyName = "effective_access")]
        public string EffectiveAccess { get; set; }

        [JsonProperty(PropertyName = "unshared_at")]
        public DateTime? UnsharedAt { get; set; }
    }

    /// <summary>
    /// A lock on a file.
    /// </summary>
    public class BoxFileLock : BoxEntity
    {
        [JsonProperty(PropertyName = "created_by")]
        public BoxUser CreatedBy { get; set; }

        [JsonProperty(PropertyName = "created_at")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty(PropertyName = "expires_at")]
        public DateTime? ExpiresAt { get; set; }

        [JsonProperty(PropertyName = "is_download_prevented")]
        public bool IsDownloadPrevented { get; set; }
    }

    /// <summary>
    /// A group of users.
    /// </summary>
    public class BoxGroup : BoxEntity
    {
        public const string FieldName = "name";

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "group_type")]
        public string GroupType { get; set; }

        [JsonProperty(PropertyName = "created_at")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty(PropertyName = "modified_at")]
        public DateTime? ModifiedAt { get; set; }
    }

    /// <summary>
    /// Someone's (a user's or a group's) access to an item, with its role.
    /// </summary>
    public class BoxCollaboration : BoxEntity
    {
        public const string FieldRole = "role";
        public const string FieldAccessibleBy = "accessible_by";

        [JsonProperty(PropertyName = "role")]
        public string Role { get; set; }

        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        /// <summary>
        /// The user or group; Type tells which. For a group, Login is empty and Name is the group's.
        /// </summary>
        [JsonProperty(PropertyName = "accessible_by")]
        public BoxCollaborator AccessibleBy { get; set; }

        [JsonProperty(PropertyName = "invite_email")]
        public string InviteEmail { get; set; }

        [JsonProperty(PropertyName = "item")]
        public BoxItem Item { get; set; }

        [JsonProperty(PropertyName = "created_by")]
        public BoxUser CreatedBy { get; set; }

        [JsonProperty(PropertyName = "created_at")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty(PropertyName = "modified_at")]
        public DateTime? ModifiedAt { get; set; }

        [JsonProperty(PropertyName = "expires_at")]
        public DateTime? ExpiresAt { get; set; }
    }

    /// <summary>
    /// The user or group of a collaboration.
    /// </summary>
    public class BoxCollaborator : BoxEntity
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "login")]
        public string Login { get; set; }
    }
}
