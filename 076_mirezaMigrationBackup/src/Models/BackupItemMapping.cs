using mireza.Migration.Core;
using System.Collections.Generic;

namespace mireza.Migration.Backup.Models
{
    public sealed class BackupItemMapping
    {
        /// <summary>
        /// New id of the item.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The emails Access Control List (ACL) definition.
        /// </summary>
        public List<AclItem> AclList { get; set; } = new List<AclItem>();

        public bool AclChangedItemSpecific { get; set; }

        /// <summary>
        ///  [optional] Only needed fore Folders Parent folder id (item id of an folder was already uploaded.)
        /// </summary>
        public string Parent { get; set; }

        /// <summary>
        ///  [optional] Only needed for Folders Folder Name
        /// </summary>
        public string FolderName { get; set; }

        /// <summary>
        /// [optional] Only needed for folders Folder path 
        /// </summary>
        public string FolderPath { get; set; }
    }
}
