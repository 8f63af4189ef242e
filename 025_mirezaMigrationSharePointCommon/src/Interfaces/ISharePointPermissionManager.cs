/*
 * Declares permission handling for a migrated document: resolving ACL items into shared-with
 * details for a path within a list, patching those details back onto the document, applying
 * sharing-link parameters, and clearing held state.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint;
using System;
using System.Collections.Generic;
using File = Microsoft.SharePoint.Client.File;
using SynchronizationContext = Microsoft.SharePoint.Client.SynchronizationContext;

namespace mireza.Migration.SharePoint.Common.Interfaces
{
    public interface ISharePointPermissionManager
    {
        SharedWithDetail ResolvePermissions(InternalDocument document,
            Guid documentListUniqueId,
            string path,
            bool checkDestinationPermissions,
            bool isPeoplePickerRequired,
            List<AclItem> aclItems);

        void Clear();

        void PatchPermission(SharedWithDetail sharedWithDetail, InternalDocument document, string path);

        /// <summary>
        /// The list item id is a Guid, while the document id is passed as a string.
        /// </summary>
        void ApplySharingLinkParameters(
            List<AclItem> aclList,
            Guid listItemId,
            Guid documentListUniqueId,
            string documentId);
    }
}
