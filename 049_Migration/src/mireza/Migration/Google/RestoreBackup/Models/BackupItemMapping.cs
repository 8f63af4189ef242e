using System.Collections.Generic;
using mireza.Migration.Core;

namespace mireza.Migration.Google.RestoreBackup.Models
{
    /// <summary>
    /// Item mapper to be imported
    /// </summary>
    /// <see cref="BackupDocumentItem"/>
    public class BackupItemMapping
    {
        /// <summary>
        /// Id holds the source DriveItemId, not the BackupDocumentItem.Id.
        /// </summary>
        string _id;
        /// <summary>
        /// Starts as an empty list until ACLs are parsed from the metadata.
        /// </summary>
        List<AclItem> _aclList = new List<AclItem>();
        bool _aclChangedItemSpecific;
        string _parent;
        string _folderName;
        string _folderPath;

        /// <summary>
        /// <see cref="BackupDocumentItem.DriveItemId"/>
        /// </summary>
        public string Id { get => _id; set => _id = value; }
        /// <summary>
        /// parsed from <see cref="BackupDocumentItem.JsonMetadata"/>. Ref: <see cref="DriveRestoreBackupItemService.GetAclItems(string)"/>
        /// </summary>
        public List<AclItem> AclList { get => _aclList; set => _aclList = value; }
        /// <summary>
        /// <see cref="BackupDocumentItem.AclChangedItemSpecific"/>
        /// </summary>
        public bool AclChangedItemSpecific { get => _aclChangedItemSpecific; set => _aclChangedItemSpecific = value; }
        /// <summary>
        /// parsed from <see cref="BackupDocumentItem.JsonMetadata"/>. Ref: <see cref="DriveRestoreBackupItemService.GetParentFromMetadata(string)"/>
        /// </summary>
        public string Parent { get => _parent; set => _parent = value; }
        /// <summary>
        /// parsed from <see cref="BackupDocumentItem.JsonMetadata"/>. Ref: <see cref="DriveRestoreBackupItemService.SetFolderNameAndPath(BackupItemMapping)"/>
        /// </summary>
        public string FolderName { get => _folderName; set => _folderName = value; }
        /// <summary>
        /// parsed from <see cref="BackupDocumentItem.JsonMetadata"/>. Ref: <see cref="DriveRestoreBackupItemService.SetFolderNameAndPath(BackupItemMapping)"/>
        /// </summary>
        public string FolderPath { get => _folderPath; set => _folderPath = value; }
    }
}
