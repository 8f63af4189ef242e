/*
 * Persistable record of one Dropbox item being migrated. It holds the item's Dropbox ids and
 * paths, the matching internal document's ids, location and path, two ACL lists, and owner, root
 * and unshare flags. Every string setter except UserId's replaces null with string.Empty, and
 * those fields start empty, so those properties never read as null. DropboxParentPathDisplay is
 * recomputed from DropboxPathDisplay on each read. ToString renders the object as JSON.
 */
using mireza.Common;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace mireza.Migration.Core
{
    public class InternalDropboxItem : InternalBase
    {
        bool isOwner;
        bool isRoot;
        bool unshareChildFolder;
        string userId;
        string zenroVoHash = string.Empty;
        string zenroVoUniqueSourceRef = string.Empty;
        string zenroVoVersion = string.Empty;
        string dropboxId = string.Empty;
        string dropboxParentSharedFolderId = string.Empty;
        string dropboxPathDisplay = string.Empty;
        string dropboxSharedFolderId = string.Empty;
        string internalDocumentId = string.Empty;
        string internalDocumentOriginalLocation = string.Empty;
        string internalDocumentOriginalUriLocation = string.Empty;
        string internalDocumentParentFolderId = string.Empty;
        string internalDocumentPath = string.Empty;
        string dropboxParentPathDisplay = string.Empty;
        /// <summary>
        /// Both lists start empty, but their setters accept null, unlike the string setters.
        /// </summary>
        List<AclItem> internalDocumentAcls = new List<AclItem>();
        List<AclItem> sharedMembersDestination = new List<AclItem>();

        #region Constructors
        public InternalDropboxItem(Configuration configuration, string userId) : base(configuration, userId)
        { }

        public InternalDropboxItem() { }

        #endregion Constructors

        public string ZenroVoHash { get { return zenroVoHash; } set { zenroVoHash = value ?? string.Empty; } }
        public string ZenroVoUniqueSourceRef { get { return zenroVoUniqueSourceRef; } set { zenroVoUniqueSourceRef = value ?? string.Empty; } }
        public string ZenroVoVersion { get { return zenroVoVersion; } set { zenroVoVersion = value ?? string.Empty; } }
        public string DropboxId { get { return dropboxId; } set { dropboxId = value ?? string.Empty; } }
        public string DropboxParentSharedFolderId { get { return dropboxParentSharedFolderId; } set { dropboxParentSharedFolderId = value ?? string.Empty; } }

        [LongText(true)]
        public string DropboxPathDisplay { get { return dropboxPathDisplay; } set { dropboxPathDisplay = value ?? string.Empty; } }
        [LongText(true)]
        public string DropboxParentPathDisplay {
            // Returns the text before the last '/' of DropboxPathDisplay and falls back to "/".
            // For example, "/a/b/c.txt" gives "/a/b". "/c.txt" gives an empty prefix and so "/".
            // "c.txt" with no slash, or an empty path, also gives "/".
            get {
               
                if (string.IsNullOrEmpty(this.DropboxPathDisplay))
                    return "/";
                var lastIndex = this.DropboxPathDisplay.LastIndexOf('/');
                if (lastIndex != -1)
                {
                    var value = this.DropboxPathDisplay.Substring(0, lastIndex);
                    if (!string.IsNullOrEmpty(value))
                    {
                        return value;
                    }
                    return "/";
                }
                return "/";
            }
               set { dropboxParentPathDisplay = value ?? string.Empty; }
        }
        [AllowNull(true)]
        public string DropboxSharedFolderId { get { return dropboxSharedFolderId; } set { dropboxSharedFolderId = value ?? string.Empty; } }
        public List<AclItem> InternalDocumentAcls { get { return internalDocumentAcls; } set { internalDocumentAcls = value; } }
        public string InternalDocumentId { get { return internalDocumentId; } set { internalDocumentId = value ?? string.Empty; } }

        [LongText(true)]
        public string InternalDocumentOriginalLocation { get { return internalDocumentOriginalLocation; } set { internalDocumentOriginalLocation = value ?? string.Empty; } }
        public string InternalDocumentOriginalUriLocation { get { return internalDocumentOriginalUriLocation; } set { internalDocumentOriginalUriLocation = value ?? string.Empty; } }
        public string InternalDocumentParentFolderId { get { return internalDocumentParentFolderId; } set { internalDocumentParentFolderId = value ?? string.Empty; } }
        [LongText(true)]
        public string InternalDocumentPath { get { return internalDocumentPath; } set { internalDocumentPath = value ?? string.Empty; } }
        public bool IsOwner { get { return isOwner; } set { isOwner = value; } }
        public bool IsRoot { get { return isRoot; } set { isRoot = value; } }
        public List<AclItem> SharedMembersDestination { get { return sharedMembersDestination; } set { sharedMembersDestination = value; } }
        public bool UnshareChildFolder { get { return unshareChildFolder; } set { unshareChildFolder = value; } }

        /// <summary>
        /// Overridden to use this class's own userId field and marked CreateIndex(false). Unlike
        /// the other string properties, it is not coerced from null.
        /// </summary>
        [CreateIndex(false)]
        public override string UserId { get { return userId; } set { userId = value; } }

        /// <summary>
        /// Serializes the object with Json.NET, including the derived DropboxParentPathDisplay and
        /// both ACL lists.
        /// </summary>
        public override string ToString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

    }
}
