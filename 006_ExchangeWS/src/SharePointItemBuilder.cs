/*
 * Builds an InternalSharePointItem from a loaded SharePoint ListItem, its role assignments and its
 * sharing settings. Common fields are set first. For OneDrive and SharePoint site exports, name,
 * URL, size and sharing come from the item's File or Folder objects; other platforms read the
 * FileRef and file size fields. FolderDepth is computed last from whichever ServerRelativeUrl was
 * set.
 */
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class SharePointItemBuilder
{
    public static InternalSharePointItem CreateItem(Configuration configuration, List<RoleAssignment> roleAssignments, ListItem spItem, bool hasUniqueRoleAssignments, Microsoft.SharePoint.Client.ObjectSharingSettings objectSharingSettings)
    {
        // Created and Modified go through Convert.ToDateTime and are stored in UTC; UniqueId is
        // read with ToString, so a null UniqueId value throws here.
        var spInternalItem = new InternalSharePointItem(configuration, null)
        {
            HasUniqueRoleAssignments = hasUniqueRoleAssignments,
            ItemId = spItem.Id,
            SharePointRoleAssignment = OneDriveHelper.RoleAssignments(roleAssignments),
            IsFolder = spItem.FileSystemObjectType == FileSystemObjectType.Folder,
            Created = Convert.ToDateTime(spItem[@"Created"]).ToUniversalTime(),
            LastModified = Convert.ToDateTime(spItem[@"Modified"]).ToUniversalTime(),
            UniqueId = spItem[@"UniqueId"].ToString()
        };

        if (configuration.MigrationPlatform == MigrationPlatformExport.OneDrive ||
            configuration.MigrationPlatform == MigrationPlatformExport.SharePointAndOneDrive ||
            configuration.MigrationPlatform == MigrationPlatformExport.SharePointSites)
        {
            // Only files have a check-out state read from File; every other item gets None.
            spInternalItem.CheckOutType = spItem.FileSystemObjectType == FileSystemObjectType.File
                ? (int)spItem.File.CheckOutType
                : (int)Microsoft.SharePoint.Client.CheckOutType.None;

            spInternalItem.ObjectSharingSettings = new mireza.Migration.Core.ObjectSharingSettings
            {
                ObjectSharingInformation = OneDriveHelper.BuildObjectSharingInformation(objectSharingSettings)
            };

            // Any item that is not a file is read through its Folder for title and URL, and gets
            // size 0.
            spInternalItem.Title = spItem.FileSystemObjectType == FileSystemObjectType.File
                ? spItem.File.Name
                : spItem.Folder.Name;

            spInternalItem.ServerRelativeUrl = spItem.FileSystemObjectType == FileSystemObjectType.File
                ? spItem.File.ServerRelativeUrl
                : spItem.Folder.ServerRelativeUrl;

            spInternalItem.FileSize = spItem.FileSystemObjectType == FileSystemObjectType.File
                ? spItem.File.Length
                : 0;

            // ParentId is filled only for OneDrive exports. It is taken from the item's
            // ParentUniqueId text with braces removed and lower-cased.
            if (configuration.MigrationPlatform != MigrationPlatformExport.SharePointSites)
            {
                spInternalItem.ParentId = spItem.FieldValuesAsText["ParentUniqueId"] != null ? spItem.FieldValuesAsText["ParentUniqueId"].ToLower().Trim('{', '}') : string.Empty;
            }
        }
        else
        {
            var serverRelativeUrl = (string)spItem["FileRef"];
            spInternalItem.ServerRelativeUrl = serverRelativeUrl;
            // The title is the last path segment, so "/sites/a/Docs/report.docx" gives
            // "report.docx".
            spInternalItem.Title = serverRelativeUrl.Split('/').Last();
            // Folders get size 0; any other item has its File_x0020_Size field converted to a
            // long.
            spInternalItem.FileSize = spItem.FileSystemObjectType == FileSystemObjectType.Folder
                ? 0
                : Convert.ToInt64(spItem["File_x0020_Size"]);
            spInternalItem.CheckOutType = spItem.FileSystemObjectType == FileSystemObjectType.File
                ? (int)spItem.File.CheckOutType
                : (int)Microsoft.SharePoint.Client.CheckOutType.None;
        }

        // Must stay after both branches, since it reads the ServerRelativeUrl that each of them
        // sets.
        spInternalItem.FolderDepth = PathHelper.GetFolderDepth(spInternalItem.ServerRelativeUrl);
        
        return spInternalItem;
    }
}
