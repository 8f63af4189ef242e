/*
 * Reads and writes import-side item records through the database layer, finding them by path, by
 * SharePoint unique id, or by the DocumentOriginalLocation column within one list.
 * AddCheckIfExistingItemCopied combines a lookup with a save: when a record already holds the same
 * original location, an item with a higher ListItemId is stored as a copy rather than as the
 * original. The Try methods return false and a null item when nothing matches, and every query
 * returns only the first match.
 */
using mireza.Common.Database;
using mireza.Migration.Core;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.SharePoint.Common
{
    public static class InternalSharePointItemImportHelper
    {
        private static readonly Logger Log = LogManager.GetLogger("InternalSharePointItemImportHelper");

        /// <summary>
        /// Checks if the document is copied.
        /// </summary>
        /// <remarks>Ignore if it is not document library, is original location is empty or root</remarks>
        public static void AddCheckIfExistingItemCopied(Configuration configuration, string importName, string sourceDocumentIdOrDocumentOriginalLocation, InternalSharePointItemImport itemToSave, Guid listUniqueId)
        {
            InternalSharePointItemImport item;
            // No record holds this location in this list yet, so the item is saved unchanged as
            // the first holder of it.
            if (!TryGetItemByOriginalLocationOrDocumentId(configuration, importName, sourceDocumentIdOrDocumentOriginalLocation, listUniqueId, out item))
            {
                AddUpdateCache(itemToSave);
                return;
            }

            //Item not in a library
            if (string.IsNullOrEmpty(sourceDocumentIdOrDocumentOriginalLocation))
            {
                AddUpdateCache(itemToSave);
                return;
            }

            // Example: the existing record has ListItemId 5 and the item to save has 9, so the
            // item is marked not original and its location is cleared before saving. With 3
            // against 5, no branch saves, and this method leaves the item unsaved.
            if (itemToSave.ListItemId > item.ListItemId)
            {
                itemToSave.IsOriginalLocation = false;
                itemToSave.DocumentOriginalLocation = string.Empty;

                AddUpdateCache(itemToSave);

                Log.Warn("Duplicate binary found, faster to copy it. Setting first item: '{0}' ({1}) ({2}) as copy of: '{3}' ({4}) ({5}), document original location: '{6}'",
                    item.Path, item.Depth, item.ListItemId, itemToSave.Path, itemToSave.Depth, itemToSave.ListItemId, sourceDocumentIdOrDocumentOriginalLocation);
            }
        }

        public static void AddUpdateCache(InternalSharePointItemImport item)
        {
            // A null item is ignored.
            item?.Save(true);
        }

        public static InternalSharePointItemImport GetByPath(Configuration configuration, string importName, Guid listUniqueId, string path)
        {
            // Path matches ignore case, and the list id constraint keeps an item with the same
            // path in another library out of the result.
            return GetById(configuration, importName, new List<DbConstraint>
            {
                new DbConstraint{Name="Path", Value = path, CollatingSequence = "NOCASE"},
                new DbConstraint{Name="ListUniqueId", Value = listUniqueId.ToString(),CollatingSequence= "NOCASE"}
            });
        }

        public static InternalSharePointItemImport GetBySharePointUniqueId(Configuration configuration, string importName, string id)
        {
            // An empty id returns null without opening the database.
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            var result = new InternalSharePointItemImport(configuration, importName);

            // Load fills the fresh object; when Load reports failure, the object is discarded and
            // null is returned.
            if (DbAccessFactory.Create(configuration, typeof(InternalSharePointItemImport), importName, true)
                                    .Load(result, id) == false)
            {
                return null;
            }

            return result;
        }

        public static bool TryGetFolderFileByOriginalLocationOrDocumentId(Configuration configuration, string importName, Guid listUniqueId, InternalDocument document, out InternalSharePointItemImport item)
        {
            // This list constraint object is shared by both queries below; unlike the path
            // lookups, these constraints set no collation.
            var listIdConstraint = new DbConstraint { Name = "ListUniqueId", Value = listUniqueId.ToString() };
            item = GetById(configuration, importName, new List<DbConstraint>
            {
                new DbConstraint{Name="DocumentOriginalLocation", Value = document.OriginalLocation },
                listIdConstraint
            });

            if (item != null)
            {
                return true;
            }

            // The second try matches the document id against the same DocumentOriginalLocation
            // column, so a record matches when that column holds either the document's original
            // location or its id.
            item = GetById(configuration, importName, new List<DbConstraint>
            {
                new DbConstraint{Name="DocumentOriginalLocation", Value = document.Id },
                listIdConstraint
            });

            return item != null;
        }


        public static bool TryGetItemByOriginalLocationOrDocumentId(Configuration configuration, string importName, string originalLocationOrId, Guid listUniqueId, out InternalSharePointItemImport item)
        {
            item = GetById(configuration, importName, new List<DbConstraint>
            {
                new DbConstraint{Name="DocumentOriginalLocation", Value = originalLocationOrId },
                new DbConstraint{Name="ListUniqueId", Value = listUniqueId.ToString() }
            });

            return item != null;
        }


        public static bool TryGetExistingItemByOriginalLocationOrDocumentId(Configuration configuration, string importName, string originalLocationOrId, Guid listUniqueId, out InternalSharePointItemImport item)
        {
            // The extra constraint IsOriginalLocation = false limits matches to records already
            // marked as copies, such as those that AddCheckIfExistingItemCopied writes.
            item = GetById(configuration, importName, new List<DbConstraint>
            {
                new DbConstraint{Name="DocumentOriginalLocation", Value = originalLocationOrId },
                new DbConstraint{Name="ListUniqueId", Value = listUniqueId.ToString() },
                new DbConstraint{Name="IsOriginalLocation", Value = false }
            });
            return item != null;
        }





        private static InternalSharePointItemImport GetById(Configuration configuration, string importName, List<DbConstraint> dbConstraints)
        {
            var objects = DbAccessFactory.Create(configuration, typeof(InternalSharePointItemImport), importName)
                .GetObjectsDeferred<InternalSharePointItemImport>(dbConstraints);
            return objects?.FirstOrDefault();
        }
    }
}
