/*
 * Finds one exported item record by its path or by its id through a deferred query that matches
 * with the case-insensitive NOCASE collation, returning the first hit or null.
 */
using mireza.Common.Database;
using mireza.Migration.Core;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.SharePoint.Common
{
    public static class InternalSharePointItemExportHelper
    {
        public static InternalSharePointItem GetByPath(Configuration configuration, string importName, string path)
        {
            return GetById(configuration, importName, new List<DbConstraint>
            {
                new DbConstraint{Name="Path",Value = path,CollatingSequence= "NOCASE"}
            });
        }

        public static InternalSharePointItem GetByItemByUniqueId(Configuration configuration, string importName, string id)
        {
            return GetById(configuration, importName, new List<DbConstraint>(0) { new DbConstraint { Name = "Id", Value = id, CollatingSequence = "NOCASE" } });
        }


        private static InternalSharePointItem GetById(Configuration configuration, string importName, List<DbConstraint> dbConstraints)
        {
            var itemsOrNull = DbAccessFactory.Create(configuration, typeof(InternalSharePointItem), importName)
                .GetObjectsDeferred<InternalSharePointItem>(dbConstraints);

            // A null query result and an empty one both give null; when there are several matches,
            // the store's order decides which one is returned.
            return itemsOrNull?.FirstOrDefault();
        }
    }
}
