using System.Collections.Generic;

namespace mireza.Migration.Core.OneDriveSharePoint
{
    /// <summary>
    /// The permissions of a migrated item: its own entries, the ones it inherits from its parents
    /// and the ones to take away on the destination.
    /// </summary>
    public class SharedWithDetail
    {
        public List<SharePointAclItem> AclItems { get; set; } = new List<SharePointAclItem>();

        public List<SharePointAclItem> AclItemsParent { get; set; } = new List<SharePointAclItem>();

        public List<SharePointAclItem> AclItemsRemove { get; set; } = new List<SharePointAclItem>();

        public bool IsInherited { get; set; }

        public bool IsParentDocumentLibrrary { get; set; }

        public bool DestinationHasUniquePermissions { get; set; }
    }
}
