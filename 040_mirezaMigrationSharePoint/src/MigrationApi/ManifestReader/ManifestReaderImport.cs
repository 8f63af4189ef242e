/*
 * Counts the objects read from an import manifest by kind and records folders, files and list
 * items in the import item cache. SaveManifest, the override the base reader calls, passes the
 * whole object list to ProcessItems, which switches on each object's Item. Folders and files
 * become new cache entries built from their ids and a path that drops the first URL segment. A
 * list item instead fetches the cached entry matching its document id and fills in hash and
 * original-location data before handing it on. The counters and _listItemId are inherited from
 * ManifestReaderBase.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using mireza.Migration.Core;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.DeploymentManifest;
using mireza.Migration.SharePoint.MigrationApi.Interfaces;

namespace mireza.Migration.SharePoint.MigrationApi.ManifestReader
{
    public class ManifestReaderImport : ManifestReaderBase
    {
        public ManifestReaderImport(Configuration configuration, string importName, bool deleteDownloadedFiles = true) : base(configuration, importName, deleteDownloadedFiles)
        {
            
        }

        private void ProcessItems(IEnumerable<SPGenericObject> spGenericObjects)
        {
            foreach (var spGenericObject in spGenericObjects)
            {
                var item = spGenericObject.Item;
                // The first matching case wins, so a type derived from another listed type must
                // appear above its base type's case.
                switch (item)
                {
                    case SPDocumentLibrary _:
                        DocumentLibrary++;
                        break;
                    case SPList _:
                        Lists++;
                        break;
                    case SPFolder folder:
                    {
                        Folders++;
                        // Drops the first path segment: "Docs/Reports/Q1" becomes "Reports/Q1",
                        // and a URL without a slash becomes an empty string.
                        var underscoreUrl = string.Join("/", folder.Url.Split('/').Skip(1));

                        var internalSharePointItemImport = new InternalSharePointItemImport(Configuration, ImportName)
                        {
                            Id = folder.Id,
                            ParentId = folder.ParentFolderId,
                            ListItemId = folder.ListItemIntId,
                            Path = underscoreUrl,
                            ListUniqueId = new Guid(folder.ContainingDocumentLibrary)
                        };
                        InternalSharePointItemImportHelper.AddUpdateCache(internalSharePointItemImport);
                        break;
                    }
                    case SPFile file:
                    {
                        Files++;
                        // Same first-segment trim as for folders.
                        var underscoreUrl = string.Join("/", file.Url.Split('/').Skip(1));

                        var internalSharePointItemImport = new InternalSharePointItemImport(Configuration, ImportName)
                        {
                            Id = file.Id,
                            ParentId = file.ParentId,
                            ListItemId = file.ListItemIntId,
                            Path = underscoreUrl,
                            ListUniqueId = new Guid(file.ListId)
                        };
                        InternalSharePointItemImportHelper.AddUpdateCache(internalSharePointItemImport);
                        break;
                    }
                    case SPListItem listItem:
                    {
                        ListItems++;

                        // Keeps the highest IntId seen so far across all list items; a lower id
                        // leaves it unchanged.
                        if (listItem.IntId >= _listItemId)
                        {
                            _listItemId = listItem.IntId;
                        }

                        // Looks up the entry by the list item's DocId. Size is then reset to zero
                        // and the list item's own Id is stored beside it.
                        var sharepointFileUpload = InternalSharePointItemImportHelper.GetBySharePointUniqueId(Configuration, ImportName, listItem.DocId);
                        sharepointFileUpload.SetConfiguration(Configuration);
                        sharepointFileUpload.Size = 0;
                        sharepointFileUpload.ListItemUniqueId = listItem.Id;

                        if (listItem.Items != null)
                            foreach (var listitem in listItem.Items)
                            {
                                switch (listitem)
                                {
                                case SPFieldCollection fieldCollection:
                                {
                                    // A null Field collection becomes an empty list, and nameless
                                    // fields are skipped, so the Name.Equals calls below never see
                                    // a null name.
                                    foreach (var field in fieldCollection.Field?.Where(x => !string.IsNullOrEmpty(x.Name)) ?? new List<SPField>(0))
                                    {
                                        if (field.Name.Equals("FileHash"))
                                        {
                                            // The hash is copied even when the value is empty.
                                            sharepointFileUpload.Hash = field.Value;
                                        }

                                        // If both location fields are present, whichever comes
                                        // later in the collection sets both the location and the
                                        // IsOriginalLocation flag.
                                        if (field.Name.Equals("DocOriginalLocation") && !string.IsNullOrEmpty(field.Value))
                                        {
                                            sharepointFileUpload.DocumentOriginalLocation = field.Value;
                                            sharepointFileUpload.IsOriginalLocation = false;
                                        }

                                        if (field.Name.Equals("OriginalDocLocation") &&
                                            !string.IsNullOrEmpty(field.Value))
                                        {
                                            sharepointFileUpload.DocumentOriginalLocation = field.Value;
                                            sharepointFileUpload.IsOriginalLocation = true;
                                        }
                                    }

                                    break;
                                }
                                }
                            }

                        // The location passed here stays unchanged by this loop if neither
                        // location field had a value.
                        InternalSharePointItemImportHelper.AddCheckIfExistingItemCopied(Configuration, ImportName, sharepointFileUpload.DocumentOriginalLocation, sharepointFileUpload, sharepointFileUpload.ListUniqueId);

                        break;
                    }
                }
            }
        }


        protected override void SaveManifest(List<SPGenericObject> spGenericObjects, IManifestReaderOptions manifestReaderOptions)
        {
            // Only the object list is used; the options are not passed on.
            ProcessItems(spGenericObjects);
        }
    }
}
