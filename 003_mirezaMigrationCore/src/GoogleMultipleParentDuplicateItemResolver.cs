/*
 * Rewrites a map of Drive documents so that each entry it reaches sits under one parent and no two
 * entries under the same parent share a title. A walk from the "root" id gives each reached entry
 * a single parent id and a slash-separated folder path, and keeps one copy per document id.
 * Entries that still collide on first parent id plus title, ignoring case, then get "(X) "
 * prefixes, and the folder paths of their descendants are rewritten to match. The map passed to
 * the constructor is edited in place and returned, and the tracker and offending-entry map are not
 * reset between calls.
 */
namespace mireza.Migration.Core
{
    using mireza.Common;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class GoogleMultipleParentDuplicateItemResolver
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("GoogleMultipleParentDuplicateItemResolver");

        /// <summary>
        /// Maps a file name from a file and its parent folders.
        /// </summary>
        private Dictionary<string, InternalDocument> validFilenames;

        /// <summary>
        /// Keeps track of the files for which we changed the path.
        /// </summary>
        private Dictionary<string, InternalDocument> offendingFilesWithChangedFileNames = new Dictionary<string, InternalDocument>();

        /// <summary>
        /// Records every title-plus-first-parent-id key already handed out by Resolve, compared
        /// without case, so a later entry with the same key is pushed to a new "(X) " name.
        /// </summary>
        private Dictionary<string, string> tracker = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public GoogleMultipleParentDuplicateItemResolver(Dictionary<string, InternalDocument> foldermap)
        {
            ThrowIf.Argument.IsNull(foldermap, nameof(foldermap));

            // Keeps the caller's dictionary itself, not a copy, so the processing methods change
            // the caller's map.
            validFilenames = foldermap;
        }

        /// <summary>
        /// Builds a display path from the folder name that sorts first, plus the title, always
        /// starting with a slash; for example, folder names ["B", "A"] and title "x" give "/A/x",
        /// and no folder names give "/x".
        /// </summary>
        public static string GetFolderPath(List<string> folderNames, string folderTitle)
        {
            string folderName = string.Empty;
            if (folderNames.Count > 0)
            {
                folderName = string.Join(@"/", new string[] { folderNames.OrderBy(i => i).FirstOrDefault(), folderTitle });
            }
            else
            {
                folderName = @"/" + folderTitle;
            }

            // Needed because the join above adds no leading slash when the folder name lacks one.
            folderName = folderName.StartsWith("/") ? folderName : "/" + folderName;
            return folderName;
        }

        /// <summary>
        /// Recursively get folders.
        /// </summary>
        /// <param name="parentId"></param>
        /// <param name="_foldermap"></param>
        /// <param name="ids"></param>
        public static void GetFoldersRecursive(string parentId, Dictionary<string, InternalDocument> _foldermap, List<InternalDocument> ids)
        {
            // Depth-first: each entry that lists parentId among its parents is added, then its own
            // children are found by using its map key as the parent id.
            foreach (var entry in _foldermap.Where(i => i.Value.ParentFolders.Contains(parentId)))
            {
                ids.Add(entry.Value);
                GetFoldersRecursive(entry.Key, _foldermap, ids);
            }
        }

        /// <summary>
        /// Processes and remaps duplicate folder names.
        /// </summary>
        /// <returns></returns>
        public List<InternalDocument> ProcessToList()
        {
            // The safe map must come first: it gives each entry the single parent id and folder
            // path that the duplicate grouping below relies on.
            this.BuildSafeMap();
            this.RemapOffendingDuplicateFolders();

            logger.Debug(string.Join(Environment.NewLine, validFilenames.Select(i => string.Format("{0}", i.Value))));
            return validFilenames.Values.ToList();
        }

        /// <summary>
        /// Processes and remaps duplicate folder names.
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, InternalDocument> ProcessToDictionary()
        {
            this.BuildSafeMap();
            this.RemapOffendingDuplicateFolders();

            logger.Debug(string.Join(Environment.NewLine, validFilenames.Select(i => string.Format("{0}", i.Value))));
            // Returns the same dictionary instance that was passed to the constructor, now edited.
            return validFilenames;
        }

        /// <summary>
        /// Processes the map for offending entries and makes sure they are remapped to a non-ambiguous  filepath.
        /// </summary>
        public void ProcessFolderMap(string parentFolderId, string parentFolderName)
        {
            // Enumerate the current offending list
            // and remap duplicates.
            foreach (var fileentry in validFilenames.Select(i => i.Value).Where(i => i.ParentFolders.Contains(parentFolderId)).ToList())
            {
                // ChangeFileName replaces the entry's parent list with just this id, so later
                // visits from its other parents no longer match the filter above; this loop still
                // enumerates the old list.
                foreach (var pparent in fileentry.ParentFolders.Where(i => i == parentFolderId))
                {
                    var newParentFolderName = ChangeFileName(pparent, parentFolderName, fileentry);
                    // Recurses with this entry as the parent, passing its new path so its children
                    // get paths such as "Docs/Sub".
                    ProcessFolderMap(fileentry.OriginalLocation, newParentFolderName);
                }
            }
        }

        private void RemapOffendingDuplicateFolders()
        {
            try
            {
                // Groups entries by first parent id joined to title, ignoring case, and keeps only
                // groups with two or more entries, which are the colliding names.
                var offendingGroup = validFilenames.GroupBy(i => i.Value.ParentFolders.FirstOrDefault() + i.Value.Title, StringComparer.OrdinalIgnoreCase)
                    .Where(i => i.Skip(1).Any()).ToDictionary(i => i.Key, i => i);

                logger.Debug($"Number of offending entries: {offendingGroup.Count()}");

                foreach (var g in offendingGroup.OrderBy(i => i.Key.Length))
                {
                    logger.Debug("Resolving path for group:" + g.Key);

                    // Groups with the same parent folder and title.
                    // The subsequent files are offending.
                    // A file could occur multiple times. By folder, recreate the file path.
                    foreach (var fileentry in g.Value.Select(i => new KeyValuePair<string, InternalDocument>(GetFolderPath(i.Value.FolderNames, i.Value.Title), i.Value)).OrderBy(i => i.Key.Length).ThenBy(i => i.Value.Created))
                    {
                        // Within a group, entries are taken by display path length and then by
                        // creation time, so the shortest, then oldest, entry claims the name in
                        // the tracker first and the rest get prefixes.
                        string filePath = fileentry.Key;

                        Resolve(filePath, fileentry.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs only the message, then rethrows so the caller sees the original exception.
                logger.Warn("Error remapping offending folders: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Remaps Context of the folder.
        /// Compares the current name to the path, and if the path already exists, prepend (X) for every instance of the full path that exists.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="entry"></param>
        private void Resolve(string path, InternalDocument entry)
        {
            try
            {
                var previousTitle = entry.Title;

                var offendingOriginalLocation = entry.OriginalLocation;

                // Leading slashes are dropped so the path rebuilt below for the children has none.
                path = path.TrimStart(new char[] { '/' });

                logger.Debug("Processing offending file title" + previousTitle + " with id #" + entry.Id);

                bool changed = false;
                while (true)
                {
                    // The key pairs the candidate title with the first parent id. Example: the
                    // first "Report" under parent p1 is stored as "Reportp1"; a second becomes
                    // "(X) Report", and a third becomes "(X) (X) Report".
                    var dictionaryKey = previousTitle + entry.ParentFolders.FirstOrDefault();
                    if (!tracker.ContainsKey(dictionaryKey))
                    {
                        tracker.Add(dictionaryKey, previousTitle);

                        logger.Debug("Found invalid entry: {0} with id #{1}. New Title: {2}", entry.Title, entry.Id, previousTitle);
                        break;
                    }

                    // Add a token (X) to the front of the name, while increments until the 
                    // name is no longer a duplicate in the map.
                    previousTitle = $"(X) " + previousTitle;

                    changed = true;

                    continue;
                }

                // Only renamed entries need their map title and their descendants' paths updated.
                if (changed)
                {
                    // Update entry Title as it has the internal (X) counter token.

                    if (validFilenames.ContainsKey(offendingOriginalLocation))
                    {
                        // The update goes through the map entry at the original location, which is
                        // the object held in the final result.
                        validFilenames[offendingOriginalLocation].Title = previousTitle;
                        logger.Debug("Changed parent entry: " + previousTitle + " with id #" + entry.Id);
                    }

                    List<InternalDocument> children = new List<InternalDocument>();

                    logger.Debug("Recursively updating children changed parent entry: " + previousTitle + " with id #" + entry.Id);
                    // Collects every descendant in the map, using the renamed entry's original
                    // location as the starting parent id.
                    GoogleMultipleParentDuplicateItemResolver.GetFoldersRecursive(offendingOriginalLocation, this.validFilenames, children);

                    logger.Debug("Recursively updated [{2}] children changed parent entry: {0} with id #{1}", previousTitle, entry.Id, children.Count());

                    // Enumerate each child and repath it below the renamed entry.

                    var idx = path.LastIndexOf('/');
                    // Swaps the last path segment for the new title; for example, path "A/Report"
                    // with new title "(X) Report" gives "A/(X) Report", and a path with no slash
                    // becomes just the new title.
                    string previousChildName = path;

                    if (idx != -1)
                    {
                        previousChildName = string.Concat(previousChildName.Substring(0, idx), @"/" + previousTitle);
                    }
                    else
                    {
                        previousChildName = previousTitle;
                    }

                    logger.Debug("Previous child path after change #" + previousChildName + " with id #" + entry.Id);


                    foreach (var child in children)
                    {
                        var originalChildLocation = child.OriginalLocation;

                        logger.Debug("Process updating child path with id #" + child.Id);

                        if (validFilenames.ContainsKey(originalChildLocation))
                        {
                            var xrecord = validFilenames[originalChildLocation];

                            logger.Debug("Updating parent folders for id #" + child.Id);

                            var oldname = xrecord.FolderNames.OrderBy(i => i).FirstOrDefault();

                            // Update the folder names for the current entry,
                            // using the display folder, which is the 
                            // 1st matched folder name on the path.
                            xrecord.FolderNames = this.ChangeParentFolders(path, xrecord, previousChildName);

                            // ChangeParentFolders edits the record's list in place and returns it,
                            // so this write-back stores the same record again.
                            this.validFilenames[originalChildLocation] = xrecord;

                            logger.Debug("Updated parent folders for id #{0} :: {1} => {2}", child.Id, oldname, xrecord.FolderNames.OrderBy(i => i).FirstOrDefault());


                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn("Error renaming duplicate folder names: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Runs the tree walk from "root", picks one copy per document id, then adds any renamed
        /// entry whose original location is not yet a key in the map.
        /// </summary>
        private void BuildSafeMap()
        {
            // The empty parent name gives each top-level entry a path equal to its own title.
            this.ProcessFolderMap("root", string.Empty);

            logger.Debug($"Number of offending files: {offendingFilesWithChangedFileNames.Count()}");

            this.RemapConflictedOffendingFilesafeMap();

            logger.Debug($"Number of consolidated folders: {this.validFilenames.Count}");

            // Entries are only added here and never replace an existing key, so the copy chosen by
            // the conflict step is kept.
            foreach (var fileEntry in offendingFilesWithChangedFileNames)
            {
                var originalLocation = fileEntry.Value.OriginalLocation;
                if (!validFilenames.ContainsKey(originalLocation))
                {
                    validFilenames[originalLocation] = fileEntry.Value;
                    logger.Debug("Updated additional path: " + originalLocation);
                }
            }
        }

        private void RemapConflictedOffendingFilesafeMap()
        {

            try
            {
                // Groups renamed entries by document id, ignoring case.
                var fileConflictGroups = offendingFilesWithChangedFileNames.GroupBy(i => i.Value.Id, StringComparer.OrdinalIgnoreCase)
                    .Where(i => i.Any()).ToDictionary(i => i.Key, i => i);

                logger.Debug("Entering duplicate files resolver");
                foreach (var fileConflictGroup in fileConflictGroups)
                {
                    try
                    {
                        logger.Debug("Resolving for file id: " + fileConflictGroup.Value.Key);

                        // Keeps the entry whose first folder name has the most slash-separated
                        // segments: "A/B/C" (3) wins over "A" (1). On a tie, the first in group
                        // order is kept.
                        var fileToRetain = fileConflictGroup.Value.OrderByDescending(i => i.Value.FolderNames.FirstOrDefault().Split(new char[] { '/' }).Count()).FirstOrDefault();

                        // Writes the kept entry under its own original location, replacing
                        // whatever was stored there.
                        this.validFilenames[fileToRetain.Value.OriginalLocation] = fileToRetain.Value;
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Error determining offending files: " + ex.Message);
                throw;
            }

            logger.Debug("Exited duplicate files resolver");
        }


        private string ChangeFileName(string path, string magicFolderName, InternalDocument fileEntry)
        {
            // Builds the entry's own path from its parent's path and its title: parent "Docs" and
            // title "a.txt" give "Docs/a.txt", and an empty parent gives "a.txt".
            string xfoldername = magicFolderName;

            if (!string.IsNullOrEmpty(xfoldername))
            {
                xfoldername += '/';
            }

            xfoldername += fileEntry.Title;


            if (!xfoldername.StartsWith(@"/"))
            {
                xfoldername = @"/" + xfoldername;
            }

            // Adding and then trimming the slash means the result never starts with a slash, even
            // if the parent path did.
            xfoldername = xfoldername.TrimStart(new char[] { '/' });

            // The entry is reduced to one folder path and one parent id, which the later grouping
            // by first parent depends on.
            fileEntry.FolderNames = new List<string>() { magicFolderName };
            fileEntry.ParentFolders = new List<string>() { path };

            // Keyed by id, so each document id appears at most once here.
            offendingFilesWithChangedFileNames[fileEntry.Id] = fileEntry;

            return xfoldername;


        }

        /// <summary>
        /// Replaces the first occurrence of the renamed parent's old path inside the entry's
        /// first-sorting folder name. Example: folder "A/Report/Sub", old path "A/Report" and new
        /// path "A/(X) Report" give "A/(X) Report/Sub".
        /// </summary>
        private List<string> ChangeParentFolders(string currentFolderPath, InternalDocument fileEntry, string fwiththenewpath)
        {
            try
            {
                var firstParentPath = fileEntry.FolderNames
                    .OrderBy(i => i).FirstOrDefault();

                firstParentPath = firstParentPath != null && !firstParentPath.StartsWith(@"/") ? @"/" + firstParentPath : firstParentPath;
                // Both sides get a leading slash before matching, so a match starts at a segment
                // boundary.
                currentFolderPath = currentFolderPath != null && !currentFolderPath.StartsWith(@"/") ? @"/" + currentFolderPath : currentFolderPath;

                var loc = firstParentPath.IndexOf(currentFolderPath);

                // When the old path is not found, the folder names are left unchanged.
                if (loc != -1)
                {
                    string repathedFolderPath = (firstParentPath.Substring(0, loc) + fwiththenewpath + firstParentPath.Substring(loc + currentFolderPath.Length)).TrimStart(new char[] { '/' });

                    logger.Debug("Need to replace from firstparentpath " + currentFolderPath + " with id #" + fileEntry.Id);

                    // Update display folder.
                    fileEntry.FolderNames.Clear();
                    // The list ends up holding only the rewritten path, and any other folder names
                    // are dropped.
                    fileEntry.FolderNames.Add(repathedFolderPath);


                    logger.Debug("replaced parent of file from parentpath {0} to {1} for file id #{2}",
                        currentFolderPath,
                        repathedFolderPath,
                        fileEntry.Id);
                }
            }
            catch (Exception ex)
            {
                logger.Warn("Error renaming duplicate folder names: " + ex.Message);
                throw;
            }

            // Returns the entry's own list, edited in place, not a copy.
            return fileEntry.FolderNames;
        }
    }
}
