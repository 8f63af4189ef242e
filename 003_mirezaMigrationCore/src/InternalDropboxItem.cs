/*
 * Links one Dropbox item to the internal document it came from. It holds Dropbox ids, paths and
 * shared-folder ids; the internal document's id, locations, parent id and path; two ACL lists; and
 * owner, root and unshare flags. Every string setter turns null into an empty string, so string
 * reads never yield null, while the list setters store whatever they are given.
 * DropboxParentPathDisplay is the one computed value and is derived from DropboxPathDisplay on
 * each read. ToString serializes the whole record to JSON.
 */
using mireza.Common;
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    public class InternalDropboxItem : InternalBase
    {
        public InternalDropboxItem(Configuration configuration, string userId)
                : base(configuration, userId)
        {
        }

        public InternalDropboxItem()
        {
        }

        private string _zenroVoHash = string.Empty;

        public string ZenroVoHash
        {
            get
            {
                return this._zenroVoHash;
            }
            set
            {
                // This null coalescing is repeated in every string setter of the class and keeps
                // the field non-null even when null is assigned.
                this._zenroVoHash = value ?? string.Empty;
            }
        }

        private string _zenroVoUniqueSourceRef = string.Empty;

        public string ZenroVoUniqueSourceRef
        {
            get
            {
                return this._zenroVoUniqueSourceRef;
            }
            set
            {
                this._zenroVoUniqueSourceRef = value ?? string.Empty;
            }
        }

        private string _zenroVoVersion = string.Empty;

        public string ZenroVoVersion
        {
            get
            {
                return _zenroVoVersion;
            }
            set
            {
                _zenroVoVersion = value ?? string.Empty;
            }
        }

        private string _dropboxId = string.Empty;
        public string DropboxId
        {
            get
            {
                return this._dropboxId;
            }
            set
            {
                this._dropboxId = value ?? string.Empty;
            }
        }

        private string _dropboxParentSharedFolderId = string.Empty;
        public string DropboxParentSharedFolderId
        {
            get
            {
                return this._dropboxParentSharedFolderId;
            }
            set
            {
                this._dropboxParentSharedFolderId = value ?? string.Empty;
            }
        }

        private string _dropboxPathDisplay = string.Empty;
        [LongText(true)]
        public string DropboxPathDisplay
        {
            get
            {
                return this._dropboxPathDisplay;
            }
            set
            {
                this._dropboxPathDisplay = value ?? string.Empty;
            }
        }

        /// <summary>
        /// Returns the part of DropboxPathDisplay before its last '/', or an empty string when
        /// there is no non-empty prefix.
        /// </summary>
        [LongText(true)]
        public string DropboxParentPathDisplay
        {
            get
            {
                if (string.IsNullOrEmpty(this.DropboxPathDisplay))
                {
                    return string.Empty;
                }

                // "/a/b/file.txt" has its last slash at index 4, giving "/a/b".
                var idx = this.DropboxPathDisplay.LastIndexOf('/');
                if (idx != -1)
                {
                    string parentFolderPath = this.DropboxPathDisplay.Substring(0, idx);

                    // "/file.txt" has its only slash at index 0, so the prefix is empty and the
                    // result is empty.
                    if (!string.IsNullOrEmpty(parentFolderPath))
                    {
                        return parentFolderPath;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                // A path with no slash at all, such as "file.txt", has no parent and returns
                // empty.
                return string.Empty;
            }
            // The assigned value goes to _dropboxParentPathDisplay, but the getter computes its
            // result from DropboxPathDisplay alone.
            set
            {
                this._dropboxParentPathDisplay = value ?? string.Empty;
            }
        }

        private string _dropboxParentPathDisplay = string.Empty;

        private string _dropboxSharedFolderId = string.Empty;
        [AllowNull(true)]
        public string DropboxSharedFolderId
        {
            get
            {
                return this._dropboxSharedFolderId;
            }
            set
            {
                this._dropboxSharedFolderId = value ?? string.Empty;
            }
        }

        private string _internalDocumentId = string.Empty;
        public string InternalDocumentId
        {
            get
            {
                return this._internalDocumentId;
            }
            set
            {
                this._internalDocumentId = value ?? string.Empty;
            }
        }

        private string _internalDocumentOriginalLocation = string.Empty;
        [LongText(true)]
        public string InternalDocumentOriginalLocation
        {
            get
            {
                return this._internalDocumentOriginalLocation;
            }
            set
            {
                this._internalDocumentOriginalLocation = value ?? string.Empty;
            }
        }

        private string _internalDocumentOriginalUriLocation = string.Empty;
        public string InternalDocumentOriginalUriLocation
        {
            get
            {
                return this._internalDocumentOriginalUriLocation;
            }
            set
            {
                this._internalDocumentOriginalUriLocation = value ?? string.Empty;
            }
        }

        private string _internalDocumentParentFolderId = string.Empty;
        public string InternalDocumentParentFolderId
        {
            get
            {
                return this._internalDocumentParentFolderId;
            }
            set
            {
                this._internalDocumentParentFolderId = value ?? string.Empty;
            }
        }

        /// <summary>
        /// Like every string field here, this starts empty and the setter maps null to empty.
        /// </summary>
        private string _internalDocumentPath = string.Empty;
        /// <summary>
        /// The original path of the document in the original tenant without the UserRootPath inserted.
        /// </summary>
        [LongText(true)]
        public string InternalDocumentPath
        {
            get
            {
                return this._internalDocumentPath;
            }
            set
            {
                this._internalDocumentPath = value ?? string.Empty;
            }
        }

        private bool _isOwner;
        public bool IsOwner
        {
            get { return this._isOwner; }
            set { this._isOwner = value; }
        }

        private bool _isRoot;
        public bool IsRoot
        {
            get { return this._isRoot; }
            set { this._isRoot = value; }
        }

        /// <summary>
        /// Unlike the string setters, this setter and the SharedMembersDestination setter have no
        /// null guard. Assigning null makes reads return null.
        /// </summary>
        private List<AclItem> _internalDocumentAcls = new List<AclItem>();

        public List<AclItem> InternalDocumentAcls
        {
            get
            {
                return this._internalDocumentAcls;
            }
            set
            {
                this._internalDocumentAcls = value;
            }
        }

        private List<AclItem> _sharedMembersDestination = new List<AclItem>();
        public List<AclItem> SharedMembersDestination
        {
            get
            {
                return this._sharedMembersDestination;
            }
            set
            {
                this._sharedMembersDestination = value;
            }
        }

        private bool _unshareChildFolder;

        public bool UnshareChildFolder
        {
            get { return this._unshareChildFolder; }
            set { this._unshareChildFolder = value; }
        }

        /// <summary>
        /// The override only adds CreateIndex; reads and writes go straight to the base's _userId
        /// field.
        /// </summary>
        [CreateIndex(false)]
        public override string UserId // overridden to add attributes
        {
            get
            {
                return this._userId;
            }
            set
            {
                this._userId = value;
            }
        }

        /// <summary>
        /// Used for export
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Every public readable property is written, including DropboxParentPathDisplay, whose
            // value is computed from DropboxPathDisplay rather than taken from its own backing
            // field.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

    }
}
