/*
 * Builds the set of property and field retrievals a CSOM list item needs for a report, as an array
 * of expressions in the shape ClientContext.Load accepts. A fixed base set covers item fields,
 * file and folder details and role-assignment flags; the configured migration platform then adds
 * platform-specific retrievals before the list is turned into an array.
 */
using mireza.Migration.Core;
using Microsoft.SharePoint.Client;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace mireza.Migration.SharePoint.Common
{
    public static partial class CsomExpressionHelper
    {
        /// <summary>
        /// Reads only MigrationPlatform from the configuration, and builds a new list on each call,
        /// so each caller gets its own array.
        /// </summary>
        public static Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>[] CreateListItemLoadExpressionsReport(mireza.Migration.Core.Configuration configuration)
        {
            List<Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>> expressionList = new List<Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>>()
              {
                i => i.FileSystemObjectType,
                i => i["FileRef"],
                i => i["FileLeafRef"],
                i => i["Modified"],
                i => i.FieldValuesAsText,
                i => i["Author"]
              };
            // objList is the same list instance as expressionList, not a copy, so every Add below
            // ends up in the returned array.
            List<Expression<System.Func<Microsoft.SharePoint.Client.ListItem, object>>> objList = expressionList;
            objList.Add(i => i["Author"]);
            objList.Add(i => i.Id);
            objList.Add(i => i.File.Length);
            objList.Add(i => i.File.ServerRelativeUrl);
            objList.Add(i => i.File.Title);
            objList.Add(i => i.File.CheckOutType);
            objList.Add(i => i.File.Name);
            objList.Add(i => i.File.ListItemAllFields.HasUniqueRoleAssignments);
            objList.Add(i => i.Id);
            objList.Add(i => i.Folder.ServerRelativeUrl);
            objList.Add(i => i.Folder.Name);
            objList.Add(i => i.Folder.ListItemAllFields.HasUniqueRoleAssignments);
            // Office365 additionally requests the unique ids of the file, the folder and the item.
            if (configuration.MigrationPlatform == mireza.Migration.Core.MigrationPlatformExport.Office365 || configuration.MigrationPlatform == mireza.Migration.Core.MigrationPlatformExport.Office365)
            {
                objList.Add(i => i.File.UniqueId);
                objList.Add(i => i.Folder.UniqueId);
                objList.Add(i => i["UniqueId"]);
            }
            // SharePoint2013 adds Editor and the field named FieldName; any other platform value
            // gets only the base set.
            if (configuration.MigrationPlatform == mireza.Migration.Core.MigrationPlatformExport.SharePoint2013)
            {
                objList.Add(i => i["Author"]);
                objList.Add(i => i["Editor"]);
                objList.Add(i => i["FieldName"]);
            }
            // ToArray copies the list as it stands, including everything added through objList.
            return expressionList.ToArray();
        }
    }
}
