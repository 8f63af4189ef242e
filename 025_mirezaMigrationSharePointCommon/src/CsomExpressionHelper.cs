using mireza.Migration.Core;
using Microsoft.SharePoint.Client;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace mireza.Migration.SharePoint.Common
{
    public static partial class CsomExpressionHelper
    {
        /// <summary>
        /// Returns the CSOM load expressions for a report pass over library items. The result has
        /// the fixed entries plus any platform-specific ones, and the same property can appear more
        /// than once.
        /// </summary>
        public static Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>[] CreateListItemLoadExpressionsReport(mireza.Migration.Core.Configuration configuration)
        {
            // These fields are requested for every item, whether it is a file or a folder.
            List<Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>> expressionList = new List<Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>>()
              {
                (Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>) (i => (object) i.FileSystemObjectType),
                (Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>) (i => i["FileRef"]),
                (Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>) (i => i["FileLeafRef"]),
                (Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>) (i => i["Modified"]),
                (Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>) (i => i.FieldValuesAsText),
                (Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>) (i => i["Author"])
              };
            // objList is the same list instance as expressionList, not a copy, so every Add below
            // ends up in the array returned at the end.
            List<Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>> objList = expressionList;
            objList.Add((Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>) (i => i["Author"]));
            objList.Add((Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>) (i => (object) i.Id));
            objList.Add((Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>) (i => (object) i.File.Length));
            objList.Add((Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>) (i => i.File.ServerRelativeUrl));
            objList.Add((Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>) (i => i.File.Title));
            objList.Add((Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>) (i => (object) i.File.CheckOutType));
            objList.Add((Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>) (i => i.File.Name));
            // Permission state is read through the file's ListItemAllFields and not from the item
            // itself. The folder entries below do the same.
            objList.Add((Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>) (i => (object) i.File.ListItemAllFields.HasUniqueRoleAssignments));
            objList.Add((Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>) (i => (object) i.Id));
            objList.Add((Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>) (i => i.Folder.ServerRelativeUrl));
            objList.Add((Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>) (i => i.Folder.Name));
            objList.Add((Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>) (i => (object) i.Folder.ListItemAllFields.HasUniqueRoleAssignments));
            // Only the cloud and cloud_2019 platforms request UniqueId from the file, the folder
            // and the item field. Any other platform gets no UniqueId expression.
            if (configuration.MigrationPlatform == mireza.Migration.Core.MigrationPlatformExport.Office365 || configuration.MigrationPlatform == mireza.Migration.Core.MigrationPlatformExport.Office365)
            {
                objList.Add((Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>) (i => (object) i.File.UniqueId));
                objList.Add((Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>) (i => (object) i.Folder.UniqueId));
                objList.Add((Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>) (i => i["UniqueId"]));
            }
            // This branch and the one above test different platform values, so at most one of them
            // adds expressions. A platform matching neither gets only the shared list.
            if (configuration.MigrationPlatform == mireza.Migration.Core.MigrationPlatformExport.SharePoint2013)
            {
                objList.Add((Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>) (i => i["Author"]));
                objList.Add((Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>) (i => i["Editor"]));
                objList.Add((Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>) (i => i["FieldName"]));
            }
            // The array is taken from expressionList, which already holds every entry added
            // through objList.
            return expressionList.ToArray();
        }
    }
}
