using mireza.Common;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Core
{
    public abstract partial class MultipleParentDuplicateItemResolver
    {
        protected Dictionary<string, InternalDocument> _foldermap;
        protected Configuration _configuration;

        #region "Abstract Methods"

        public abstract List<PathInternalDocument> MapDestinationToSourceIfExists(List<PathInternalDocument> duplicatePathsDocuments);


        #endregion

        #region "fields"
        private readonly Dictionary<string, string> _childFolderMappings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, InternalDocument> _foldersToBeAdded = new Dictionary<string, InternalDocument>();
        private readonly HashSet<string> _resolvedPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        #endregion

        #region "Constructor"
        protected MultipleParentDuplicateItemResolver(Dictionary<string, InternalDocument> foldermap, Configuration configuration)
        {
            ThrowIf.Argument.IsNull(foldermap, nameof(foldermap));
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            _foldermap = foldermap;
            _configuration = configuration;
        }
        #endregion

        private static readonly Logger _logger = LogManager.GetLogger("MultipleParentDuplicateItemResolver");

        /// <summary>
        /// Uses the alphabetically first folder name as parent, e.g. (["b", "a"], "X") gives
        /// "/a/X"; with no folder names it gives "/X".
        /// </summary>
        public static string GetFolderPath(List<string> folderNames, string folderTitle)
        {
            string filepath = string.Empty;
            filepath = folderNames.Count > 0 ? string.Join("/", new string[]{
                folderNames.OrderBy(o=>o).FirstOrDefault(), folderTitle
            }) : "/" + folderTitle;

            filepath = filepath.StartsWith("/") ? filepath : "/" + filepath;
            return filepath.Trim();
        }

        /// <summary>
        /// Depth first: each child is added before its own children, so ids lists parents ahead of
        /// descendants.
        /// </summary>
        public static void GetFoldersRecursive(string parentId, Dictionary<string, InternalDocument> foldermap,
            List<InternalDocument> ids)
        {
            // Parent links must not form a cycle, or the recursion does not end.
            foreach (var doc in foldermap.Where(o => o.Value.ParentFolders.Contains(parentId)))
            {
                ids.Add(doc.Value);
                GetFoldersRecursive(doc.Key, foldermap, ids);
            }
        }

        /// <summary>
        /// Runs the same steps as ProcessToDictionary; each call walks the tree and renames again
        /// on the current map.
        /// </summary>
        public List<InternalDocument> ProcessToList()
        {
            ProcessAdditionalFolders();
            ResolveDuplicateOriginalLocations();
            PrintDebugFolderInformation();
            return _foldermap.Values.ToList();
        }

        public Dictionary<string, InternalDocument> ProcessToDictionary()
        {
            ProcessAdditionalFolders();
            ResolveDuplicateOriginalLocations();
            PrintDebugFolderInformation();
            return _foldermap;
        }

        private void PrintDebugFolderInformation()
        {
            if (_logger.IsDebugEnabled && _foldermap?.Count>0)
            {
                _logger.Debug("PrintDebugFolderInformation - START of Pretty print: {0}",
                    _foldermap.Count);

                //Dictionaries in c# don't have fixed sort - typically new item always goes at end. 
                int take = 5000;
                int skip = 0;
                do
                {
                    _logger.Debug(string.Join("\r\n", _foldermap.Skip(skip).Take(take).Select(o =>
                    {
                        return string.Format("Folder: {0}", o.Value);
                    })));
                    skip += take;
                }
                while (skip <= _foldermap.Count);

                _logger.Debug("PrintDebugFolderInformation - END with Count: {0}",
                    _foldermap.Count);
            }
        }

        /// <summary>
        ///     Do a depth first traversal across the folder tree:
        ///     Reason for depth traversal:
        ///     -- updating the file path of a parent should be done before any child Folders.
        ///     -- Keep consolidating folder names on parents so child path just need 1 update each
        /// </summary>
        public void ProcessFolderMap(string parentFolderId, string parentFolderName)
        {
            // ToList takes a snapshot, since SetFolderInfoAsDocument changes ParentFolders during
            // the loop.
            foreach (var node in _foldermap.Select(o=>o.Value)
                .Where(o => o.ParentFolders.Contains(parentFolderId)).ToList())
            {
                string mappedFirstLocation = GetOriginalLocation(node);

                // A node listing the same parent twice is handled once per listing.
                foreach (var folderName in node.ParentFolders.Where(o => o == parentFolderId))
                {
                    var newFolderName = SetFolderInfoAsDocument(folderName, parentFolderName, node);
                    ProcessFolderMap(mappedFirstLocation, newFolderName);
                }
            }

        }

        private string GetOriginalLocation(InternalDocument o)
        {
            var mappedFirstLocation = o.OriginalLocation;
            // For cloud storage exports a non-empty CloudStorageOriginalLocation takes the place
            // of OriginalLocation.
            if (_configuration.IsCloudStorageExport() && !string.IsNullOrEmpty(o.CloudStorageOriginalLocation))
            {
                mappedFirstLocation = o.CloudStorageOriginalLocation;
            }
            return mappedFirstLocation;
        }

        private void ResolveDuplicateOriginalLocations()
        {
            try
            {
                // Only locations shared by two or more folders are kept; the match ignores case,
                // so "/Docs" and "/docs" count as the same place.
                var folderIdsDuplicates = _foldermap.GroupBy(o => o.Value.OriginalLocation, StringComparer.OrdinalIgnoreCase)
                                  .Where(o => o.Skip(1).Any())
                                  .ToDictionary(o => o.Key, o => o);

                _logger.Debug("Before Duplicate resolver count: {0}", folderIdsDuplicates.Count);

                //there was a problem where we had /move me folder and /MoveMe/MoveMe inside. Processing it's sorted by length.
                foreach (var group in folderIdsDuplicates.OrderBy(o=>(o.Key.Length)))
                {
                    _logger.Debug("Processing Duplicate - start key: {0}", group.Key);
                    // Within one location the shortest path comes first and, on equal length, the
                    // earliest created document, so renaming follows a fixed order.
                    var duplicatedOriginalLocations =
                        group.Value.Select(o => new { Path = GetFolderPath(o.Value.FolderNames, o.Value.Title), Document = o.Value })
                            .OrderBy(o => o.Path.Length).ThenBy(o => o.Document.Created).ToList();

                    //This can be any number because it is difference data from each user. 
                    List<PathInternalDocument> duplicatePathsDocuments = duplicatedOriginalLocations.Select(o => new PathInternalDocument(o.Path, o.Document)).ToList();

                    //Allow subclasses to remove known duplicates and map destination files directly to Source files:
                    var forRenamesToProcess = MapDestinationToSourceIfExists(duplicatePathsDocuments);

                    //Loop thru folder path to append id's for those that have duplicates.
                    foreach (var forRename in forRenamesToProcess)
                    {
                        var path = forRename.Path?.Trim();
                        ResolveDuplicatePath(path, forRename.Document);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Warn("Error while processing for Duplication ex: {error}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Order matters: the tree walk fills _foldersToBeAdded, the unique-location pass writes
        /// its picks next, and the final loop only fills keys still free, so those picks always
        /// win.
        /// </summary>
        private void ProcessAdditionalFolders()
        {
            // "NA" is the parent id the walk starts from, and the root path starts empty.
            ProcessFolderMap("NA", string.Empty);
            _logger.Debug("ProcessAdditionalFolders -After CleanUpMapping:{0}", _foldersToBeAdded.Count);
            if(_configuration.IsCloudStorageExport())
            {
                //Prior paths might not be correct if this the case
                _foldermap.Clear();
            }
            VerifyAndAddFolderWithUniqueLocation();

            _logger.Debug("ProcessAdditionalFolders -Before adding _foldersToBeAdded:{0}", _foldermap.Count);
            foreach (var foldersToAdd in _foldersToBeAdded)
            {
                var originalLocation = GetOriginalLocation(foldersToAdd.Value);
                // An existing key is never overwritten here, so a folder already placed for that
                // location stays.
                if (!_foldermap.ContainsKey(originalLocation))
                {
                    _foldermap[originalLocation] = foldersToAdd.Value;
                    _logger.Debug("ProcessAdditionalFolders - adding folder {0}", originalLocation);
                }
            }
        }

        /// <summary>
        /// Added to handle rare context where multiple document Id's  where processed as a folder.
        /// This has to run before dupliate resolver so duplicates could be detected.
        /// </summary>
        private void VerifyAndAddFolderWithUniqueLocation()
        {
            try
            {
                // Grouping by Id ignores case, so ids that differ only by case are merged into one
                // entry.
                var folderIdsDuplicates = _foldersToBeAdded.GroupBy(o => o.Value.Id, StringComparer.OrdinalIgnoreCase)
                     .Where(o => o.Any())
                     .ToDictionary(o => o.Key, o => o);

                _logger.Debug("VerifyAndAddFolderWithUniqueLocation Before setting:");

                foreach (var group in folderIdsDuplicates)
                {
                    _logger.Debug("VerifyAndAddFolderWithUniqueLocation - processing folder id: {0}", group.Value.Key);
                    // The entry with the most folder names is kept for each id.
                    var foldersToAdd = group.Value.OrderByDescending(o => o.Value.FolderNames.Count).FirstOrDefault();

                    // Keyed by OriginalLocation, so a later id with the same location replaces an
                    // earlier one.
                    _foldermap[foldersToAdd.Value.OriginalLocation] = foldersToAdd.Value;
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Verify {error}", ex.Message);
                throw;
            }

            _logger.Debug("VerifyAndAddFolderWithUniqueLocation - Done");
        }

        /// <summary>
        ///Create a mock Document to simulate a folder. 
        /// </summary>
        private string SetFolderInfoAsDocument(string folderId, string folderName, InternalDocument document)
        {
            var newFolderName = folderName;
            if (!string.IsNullOrEmpty(newFolderName))
            {
                newFolderName += "/";
            }
            newFolderName += document.Title;

            // Adding then trimming the slash leaves the path without a leading "/" in every case.
            if (!newFolderName.StartsWith("/"))
            {
                newFolderName = "/" + newFolderName;
            }

            newFolderName = newFolderName.TrimStart('/');
            document.OriginalLocation = GetOriginalLocation(document);
            // Replaces every earlier parent with this one, which is how a folder with several
            // parents ends up with one.
            document.FolderNames = new List<string> { folderName };
            document.ParentFolders = new List<string> { folderId };

            // Keyed by Id, so when a document is reached under several parents the last one
            // processed is kept.
            _foldersToBeAdded[document.Id] = document;
            return newFolderName;
        }

        /// <summary>
        /// The first folder that reaches a path keeps it; each later one gets "(X) " before its title
        /// until its path is free, and every folder below it is moved under the new path.
        /// </summary>
        private void ResolveDuplicatePath(string path, InternalDocument document)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            var parentPath = path.Substring(0, Math.Max(path.LastIndexOf('/'), 0));
            var title = document.Title;
            var newPath = path;
            while (!_resolvedPaths.Add(newPath))
            {
                title = "(X) " + title;
                newPath = parentPath + "/" + title;
            }

            if (newPath == path)
            {
                return;
            }

            _logger.Debug("Duplicate folder path {0} of id {1} renamed to {2}", path, document.Id, newPath);
            document.Title = title;
            var children = new List<InternalDocument>();
            GetFoldersRecursive(GetOriginalLocation(document), _foldermap, children);
            foreach (var child in children)
            {
                AddDuplicateLocationIfExisting(path, child, newPath);
            }
        }

        /// <summary>
        /// Add Folder Duplicate Resolution that applies to all exports and Imports to any cloud. 
        /// This case is about a Folder Id's on Drive does not identify the parentes correct.
        /// In those cases we just take the parents from the file level
        /// </summary>
        private List<string> AddDuplicateLocationIfExisting(string mappedFirstFileLocation, InternalDocument node,
            string mappedFolderNameOfDuplicate)
        {

            try
            {
                // Both sides get a leading "/" so the substring search compares like with like.
                var folderName = node.FolderNames.OrderBy(o => o).FirstOrDefault();
                folderName = folderName != null && !folderName.StartsWith("/") ? "/" + folderName : folderName;
                mappedFirstFileLocation = mappedFirstFileLocation != null && !mappedFirstFileLocation.StartsWith("/") ? "/" + mappedFirstFileLocation : mappedFirstFileLocation;

                // Only the first match is replaced, e.g. folder "/Team/Old/Sub" with location
                // "/Team/Old" and replacement "New" becomes "New/Sub".
                var index = folderName.IndexOf(mappedFirstFileLocation);

                //Not all File's will exist on folder-- make sure that those that are folders don't get this applied to.
                if (index != -1)
                {
                    var value = (folderName.Substring(0, index) + mappedFolderNameOfDuplicate + folderName.Substring(index +
                        mappedFirstFileLocation.Length)).Trim().TrimStart(new char[] { '/' });

                    _logger.Debug("Updating config for folderId: {0} where node.id: {1}", mappedFirstFileLocation, node.Id);
                    // FolderNames is left with exactly one entry holding the rewritten path.
                    node.FolderNames.Clear();
                    node.FolderNames.Add(value);

                    _logger.Debug("Updated: path in folder map with key: {0}, where -- folderId: {1} --  folderName: {2}", mappedFirstFileLocation, value, node.Id);
                }
            }
            catch (Exception ex)
            {
                _logger.Warn("Error while processing for foldername to be added: {error}", ex.Message);
                throw;
            }

            return node.FolderNames;
        }
    }
}
