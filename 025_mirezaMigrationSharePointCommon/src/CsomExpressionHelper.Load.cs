using System.Collections.Generic;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;

namespace mireza.Migration.SharePoint.Common
{
    // Load expressions the 029 CSOM client asks for; the original partial was not in the sources.
    // Written from the callers: each names the properties the caller reads afterwards.
    public static partial class CsomExpressionHelper
    {
        public static Expression<System.Func<List, object>>[] CreateListLoadExpressions()
        {
            return new Expression<System.Func<List, object>>[]
            {
                l => l.Id, l => l.Title, l => l.Description, l => l.BaseTemplate, l => l.BaseType,
                l => l.Hidden, l => l.ItemCount, l => l.Created, l => l.LastItemModifiedDate,
                l => l.RootFolder.ServerRelativeUrl, l => l.EntityTypeName, l => l.EnableVersioning,
                l => l.Fields, l => l.SchemaXml, l => l.HasUniqueRoleAssignments,
            };
        }

        public static Expression<System.Func<ListCollection, object>>[] CreateListCollectionLoadExpressions()
        {
            var perList = CreateListLoadExpressions();
            return new Expression<System.Func<ListCollection, object>>[] { c => c.Include(perList) };
        }

        /// <summary>Item expressions for a migration pass; <paramref name="extraFieldNames"/> adds named
        /// columns, <paramref name="includeDescriptionColumn"/> adds the "_ExtendedDescription" column.</summary>
        public static Expression<System.Func<ListItem, object>>[] CreateListItemLoadExpressions(
            mireza.Migration.Core.Configuration configuration,
            IEnumerable<string> extraFieldNames = null,
            bool includeDescriptionColumn = false)
        {
            var list = new List<Expression<System.Func<ListItem, object>>>(CreateListItemLoadExpressionsReport(configuration))
            {
                i => i["Editor"], i => i["Created"], i => i["Title"], i => i.HasUniqueRoleAssignments,
            };
            if (extraFieldNames != null)
                foreach (var name in extraFieldNames)
                {
                    var n = name;
                    list.Add(i => i[n]);
                }
            if (includeDescriptionColumn)
                list.Add(i => i["_ExtendedDescription"]);
            return list.ToArray();
        }

        /// <summary>Folder expressions for counting the files under a site folder (OneDriveCsomClient.GetFileCounts).</summary>
        public static Expression<System.Func<Folder, object>>[] GetSmTotalFileCounts()
        {
            return new Expression<System.Func<Folder, object>>[]
            {
                f => f.ServerRelativeUrl, f => f.ItemCount,
                f => f.Folders.Include(s => s.ServerRelativeUrl, s => s.ItemCount, s => s.ListItemAllFields),
            };
        }
    }
}
