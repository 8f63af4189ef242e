/*
 * Rebuilds the folder hierarchy for a partial OneDrive migration from the entries stored for one
 * import. BuildAndSaveFolderStructure loads the import's entries. For each entry queried with
 * notComplete false, it creates one folder document for every path prefix of the entry's first
 * folder name. It then links each folder to its parent path and saves it. Finally it points each
 * of those entries at the Id of its deepest folder. SplitPathIntoFolders and GetFolderKey build
 * paths the same way, so the keys stored for folders match the keys looked up for files.
 */
using mireza.Common;
using mireza.Migration.Core;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.SharePoint.OneDriveOnline
{
    /// <summary>
    /// Class OneDrivePartialMigrationUtil.
    /// </summary>
    public static class OneDrivePartialMigrationUtil
    {
        private static readonly Logger _logger = LogManager.GetLogger("mireza.Migration.SharePoint.OneDrivePartialMigrationUtil");
        /// <summary>
        /// Builds the and save folder structure.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="importName">Name of the import.</param>
        /// <param name="dbAccess">The database access.</param>
        public static void BuildAndSaveFolderStructure(Configuration configuration, string importName, IDbAccess dbAccess)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(importName, nameof(importName));
            ThrowIf.Argument.IsNull(dbAccess, nameof(dbAccess));
            // When the configuration is not a partial migration, nothing is read or saved.
            if (!configuration.IsPartialMigration)
            {
                _logger.Warn("Skipping folder structure by request.", "configuration not partial");
                return;
            }
            // Entries queried with notComplete true are loaded and keyed by Id. Only entries whose
            // Load succeeds are kept, and a later entry with the same Id replaces an earlier one.
            Dictionary<string, InternalDocument> docs = new Dictionary<string, InternalDocument>();
            foreach (string entryId in (from o in dbAccess.GetEntries(new Dictionary<string, object>
            {
                ["importName"] = importName,
                ["notComplete"] = true
            }) select o.Id).ToList())
            {
                InternalDocument dItem = new InternalDocument(configuration, importName, dbAccess);
                if (dItem.Load(entryId))
                {
                    docs[dItem.Id] = dItem;
                }
            }
            // The first loaded entry whose ParentFolders contains "/" is taken as the site root
            // folder. When there is none, kv is the default pair and kv.Value is null, which every
            // later use checks.
            KeyValuePair<string, InternalDocument> kv = (from o in docs
                                                         where o.Value.ParentFolders != null && o.Value.ParentFolders.Contains("/")
                                                         select o).FirstOrDefault();
            if (kv.Value != null)
            {
                _logger.Trace("Site root folder document: ${item}", kv.Value.FileName);
            }
            // The Id list is kept because the same entries are loaded again in the final pass,
            // after the folders are saved.
            List<string> fileIds = (from o in dbAccess.GetEntries(new Dictionary<string, object>()
            {
                ["importName"] = importName,
                ["notComplete"] = false
            }) select o.Id).ToList();
            // fList maps each folder's full path, for example "A/B", to its folder document; the
            // first document stored for a path wins.
            Dictionary<string, InternalDocument> fList = new Dictionary<string, InternalDocument>();
            foreach (string fileId in fileIds)
            {
                InternalDocument item = new InternalDocument(configuration, importName, dbAccess);
                if (!item.Load(fileId))
                {
                    _logger.Warn("Item not located {id}", fileId);
                    continue;
                }
                string folderName;
                // Entries with no ParentFolders or no FolderNames produce no folders, and only the
                // first folder name is used.
                if (((item.ParentFolders == null) || !item.ParentFolders.Any<string>()) || ((item.FolderNames == null) || !item.FolderNames.Any<string>()))
                {
                    continue;
                }
                folderName = item.FolderNames.First<string>();
                _logger.Trace("Document [{id}] with folder -> [{folderName}]", item.Id, folderName);
                // For "A/B/C" this yields ("C","A/B"), ("B","A") and ("A",""), so every ancestor
                // level gets its own folder entry.
                List<ValueTuple<string, string>> paths = SplitPathIntoFolders(folderName);
                if (paths.Count <= 0)
                {
                    continue;
                }
                foreach (ValueTuple<string, string> level in paths)
                {
                    string fullPath;
                    // A folder document is built for every level, even when its path is already in
                    // fList; in that case it is dropped.
                    InternalDocument documentItem = new InternalDocument(configuration, importName, dbAccess)
                    {
                        FileBytes = new byte[0]
                    };
                    string path = level.Item2;
                    fullPath = string.Empty;
                    documentItem.Id = Guid.NewGuid().ToString();
                    documentItem.IsFolder = true;
                    // A top-level folder's key is its own name and it gets no FolderNames. A
                    // nested folder's key is the parent path plus its name, and its FolderNames
                    // holds the parent path, which is also the parent's fList key.
                    if (string.IsNullOrEmpty(path))
                    {
                        fullPath = level.Item1 ?? string.Empty;
                    }
                    else
                    {
                        fullPath = path + "/" + level.Item1;
                        documentItem.FolderNames = new List<string>
                        {
                            level.Item2
                        };
                    }
                    if (!fList.ContainsKey(fullPath))
                    {
                        documentItem.FileName = level.Item1;
                        documentItem.OriginalLocation = fullPath;
                        // When a derived path equals the root entry's FileName, ignoring case, the
                        // existing root entry is stored in place of a new folder.
                        if ((kv.Value != null) && IsSameLocation(documentItem.OriginalLocation, kv.Value.FileName))
                        {
                            fList[fullPath] = kv.Value;
                        }
                        else
                        {
                            fList[fullPath] = documentItem;
                            _logger.Trace("Found [{doc}], original location [{path}]", documentItem.FileName, fullPath);
                        }
                    }
                    else
                    {
                        _logger.Trace("Path [{path}] already processed.", fullPath);
                    }
                }
            }
            foreach (KeyValuePair<string, InternalDocument> kvp in fList)
            {
                // Second pass: a folder whose parent path is a key in fList gets that parent's
                // OriginalLocation as its ParentFolders.
                if (((kvp.Value.FolderNames != null) && kvp.Value.FolderNames.Any<string>()) && fList.TryGetValue(kvp.Value.FolderNames.First<string>(), out InternalDocument parent))
                {
                    kvp.Value.ParentFolders = new List<string>
                    {
                        parent.OriginalLocation
                    };
                    _logger.Trace("Document [{doc}] sub folder of [{folder}]", kvp.Value.FileName, parent.OriginalLocation);
                }
                // An empty ParentFolders becomes the root "/". A null list stays null, because the
                // lifted comparison null <= 0 is false.
                if (kvp.Value.ParentFolders?.Count <= 0)
                {
                    kvp.Value.ParentFolders = new List<string>
                    {
                        "/"
                    };
                    _logger.Trace("Document [{doc}] top level folder of [{folder}]", kvp.Value.FileName, "/");
                }
                // The root entry reused from the loaded entries is not saved again. Every other
                // folder, each with a fresh GUID Id, goes to Save(true).
                if ((kvp.Value.Id != kv.Value?.Id) && kvp.Value.Save(true))
                {
                    _logger.Trace("Document [{doc}] by parent location [{path}]", kvp.Value.FileName, kvp.Value.OriginalLocation);
                }
            }
            // Final pass: entries are reloaded and given the Id of the folder for their first
            // folder name, so a file in "A/B" points at the "A/B" folder. Entries whose key is not
            // in fList are left unchanged.
            foreach (string fileId in fileIds)
            {
                InternalDocument item = new InternalDocument(configuration, importName, dbAccess);
                if (!item.Load(fileId))
                {
                    _logger.Warn("Item not located {id}", fileId);
                    continue;
                }
                if (((item.FolderNames != null) && item.FolderNames.Any<string>()) && fList.TryGetValue(GetFolderKey(item.FolderNames.First<string>()), out InternalDocument folderDocument))
                {
                    item.ParentFolders = new List<string>
                    {
                        folderDocument.Id
                    };
                    if (item.Save(true))
                    {
                        _logger.Trace("File [{doc}] updated with parent folder id [{id}], path [{path}].", item.FileName, folderDocument.Id, folderDocument.OriginalLocation);
                    }
                }
            }
        }

        /// <summary>
        /// Returns (folder, parent path) pairs from the deepest segment up to the top; a null or
        /// empty name gives an empty list. Folder names are trimmed, but the parent path is joined
        /// from untrimmed segments.
        /// </summary>
        internal static List<(string, string)> SplitPathIntoFolders(string folderName)
        {
            List<ValueTuple<string, string>> pairs = new List<ValueTuple<string, string>>();
            if (!string.IsNullOrEmpty(folderName))
            {
                List<string> segments = (from o in folderName.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries)
                                      select o).ToList<string>();
                // A non-empty string made only of slashes leaves segments empty and yields no pairs.
                while (segments.Count > 0)
                {
                    string folder = segments.Last<string>()?.Trim();
                    segments.RemoveAt(segments.Count - 1);
                    // The path is joined after the current segment is removed, so it holds only
                    // the segments above the current folder.
                    string path = string.Join("/", segments);
                    pairs.Add(new ValueTuple<string, string>(folder, path));
                }
            }
            return pairs;
        }

        /// <summary>
        /// Returns the fList key of the deepest folder of the given folder name.
        /// </summary>
        private static string GetFolderKey(string folderName)
        {
            // paths[0] is the deepest level, so the key is rebuilt exactly like fullPath in
            // BuildAndSaveFolderStructure. Input that splits into no segments is returned
            // unchanged.
            List<(string, string)> paths = SplitPathIntoFolders(folderName);
            if (paths.Count <= 0)
            {
                return folderName;
            }
            return string.IsNullOrEmpty(paths[0].Item2) ? (paths[0].Item1 ?? string.Empty) : paths[0].Item2 + "/" + paths[0].Item1;
        }

        internal static bool IsSameLocation(string path, string fileName)
        {
            // The comparison is culture-invariant and ignores case, so "Documents" and "documents"
            // count as the same location; two nulls also compare equal.
            return (string.Compare(path, fileName, StringComparison.InvariantCultureIgnoreCase) == 0);
        }
    }
}
