/*
 * Builds an in-memory tree of folders and files from an HTML takeout manifest, then derives folder
 * paths and the longest path from that tree. ParseTakeoutManifest loads the HTML, finds the
 * element with id html-content and hands it to ParseRootFolder, which creates an unnamed root
 * directory. Each main-content descendant then goes through ParseFirstLevelDiv, where main-section
 * children become files and cell or col children go to AddFolders, which recurses for nested
 * levels. GoogleTakeoutManifestItem nodes hold child lists and a Parent link, and FullPath,
 * Height, LongestPathNodes and AllDirectories walk those links. GetAllFolders and
 * GetLongestPathLength work on an already parsed tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HtmlAgilityPack;
using NLog;
using Pri.LongPath;
using mireza.Common;

namespace mireza.Migration.Google.Takeout
{
    public class GoogleTakeoutManifestHelper
    {
        /// <summary>
        /// Records parse exceptions, which are swallowed so that callers receive null instead.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger("mireza.Migration.Google.Takeout.GoogleTakeoutManifestHelper");

        public static IGoogleTakeoutManifestItem? ParseTakeoutManifest(
            string manifestFileName)
        {
            ThrowIf.Argument.IsNull(manifestFileName,
                nameof(manifestFileName));

            System.IO.FileInfo path = new(manifestFileName);
            // A missing file yields null, the same result a parse failure gives.
            if (!path.Exists)
            {
                return null;
            }

            using Stream manifestFileStream = path.OpenRead();
            // The using declaration keeps the stream open for the whole parse and disposes it when
            // this method returns.
            return ParseTakeoutManifest(manifestFileStream);
        }

        public static IGoogleTakeoutManifestItem? ParseTakeoutManifest(
            Stream manifestFileStream)
        {
            ThrowIf.Argument.IsNull(manifestFileStream,
                nameof(manifestFileStream));

            GoogleTakeoutManifestItem? takeoutManifest = null;

            // Any exception while loading or walking the HTML is logged and swallowed. Because
            // takeoutManifest is assigned only after ParseRootFolder returns, a failure partway
            // through returns null rather than a partial tree.
            try
            {
                HtmlDocument doc =  new HtmlDocument();
                doc.Load(manifestFileStream);
                HtmlNode? mainDiv =
                    doc.GetElementbyId("html-content");
                // Without an html-content element the result is null, not an empty root.
                if (mainDiv != null)
                {
                    takeoutManifest = ParseRootFolder(mainDiv);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error parsing the takeout manifest");
            }

            return takeoutManifest;
        }

        /// <summary>
        /// The root item has an empty Name, and GetPath stops at the first ancestor with an empty
        /// name. Every FullPath below is therefore relative to this root and does not start with a
        /// separator.
        /// </summary>
        private static GoogleTakeoutManifestItem? ParseRootFolder(HtmlNode? firstLevelFolderDiv)
        {
            if (firstLevelFolderDiv == null)
            {
                return null;
            }

            GoogleTakeoutManifestItem takeoutManifest
                = new GoogleTakeoutManifestItem
                {
                    Name = string.Empty,
                    ChildItems =
                        new List<GoogleTakeoutManifestItem>(),
                    Type = GoogleTakeoutManifestItemType.Directory
                };


            if (firstLevelFolderDiv.ChildNodes.Count > 0)
            {
                // Descendants searches the whole subtree, not just direct children, so
                // main-content divs nested at any depth each attach their items directly to the
                // root. The query is lazy and is evaluated again by Any and by the loop.
                IEnumerable<HtmlNode> firstLevelDivs
                    = firstLevelFolderDiv
                        .Descendants()
                        .Where(element =>
                            element.HasClass("main-content"));

                if (firstLevelDivs.Any())
                {
                    ParseFirstLevelDivs(firstLevelDivs, takeoutManifest);
                }
            }

            return takeoutManifest;
        }

        private static void ParseFirstLevelDivs(
            IEnumerable<HtmlNode> firstLevelDivs,
            IGoogleTakeoutManifestItem takeoutManifest)
        {
            foreach (HtmlNode firstLevelDiv in firstLevelDivs)
            {
                ParseFirstLevelDiv(firstLevelDiv, takeoutManifest);
            }
        }

        /// <summary>
        /// Within one main-content div, main-section direct children are files at root level.
        /// Direct children marked cell, or marked both col and base-4, describe folders and are
        /// handled by AddFolders.
        /// </summary>
        private static void ParseFirstLevelDiv(HtmlNode firstLevelDiv,
            IGoogleTakeoutManifestItem takeoutManifest)
        {

            if (firstLevelDiv == null)
            {
                return;
            }

            // direct files
            IEnumerable<HtmlNode> directFileDivs
                = firstLevelDiv
                    .ChildNodes
                    .Where(element =>
                        element.HasClass("main-section"));

            if (directFileDivs.Any())
            {
                AddFiles(directFileDivs, takeoutManifest);
            }

            // direct folders.
            AddFolders(GetAllSecondLevelDivs(firstLevelDiv),
                takeoutManifest);
        }

        /// <summary>
        /// Selects direct children only. The same filter is reused at each nested level inside
        /// AddFolders, so a col must carry both col and base-4 to be descended into.
        /// </summary>
        private static IEnumerable<HtmlNode> GetAllSecondLevelDivs(
            HtmlNode firstLevelDiv)
        {
            return firstLevelDiv
                    .ChildNodes
                    .Where(element =>
                        element.HasClass("cell") ||
                        (element.HasClass("col")
                         && element.HasClass("base-4")));
        }

        /// <summary>
        /// Files for which GetFileName finds no name are skipped. A null parent, which AddFolders
        /// passes when no folder heading preceded the col, drops all the files.
        /// </summary>
        private static void AddFiles(
            IEnumerable<HtmlNode> directFileDivs,
            IGoogleTakeoutManifestItem? takeoutManifest)
        {
            // direct files
            if (directFileDivs == null ||
                takeoutManifest == null)
            {
                return;
            }

            foreach (HtmlNode fileDiv in directFileDivs)
            {
                string? fileName = GetFileName(fileDiv);
                if (!string.IsNullOrEmpty(fileName))
                {
                    GoogleTakeoutManifestItem fileNode
                        = new GoogleTakeoutManifestItem
                        {
                            Type = GoogleTakeoutManifestItemType.File,
                            Name = fileName, 
                            Parent = takeoutManifest
                        };
                    // A null ChildItems list would drop the file; directory items built by this
                    // parser always get a list.
                    takeoutManifest.ChildItems?.Add(fileNode);
                }
            }
        }

        private static void AddFolders(
            IEnumerable<HtmlNode> secondLevelDivs,
            IGoogleTakeoutManifestItem? takeoutManifest)
        {
            // direct folders and files.

            if (secondLevelDivs == null ||
                takeoutManifest == null)
            {
                return;
            }

            // Holds the folder created by the most recent cell. The col siblings that follow
            // attach their files and subfolders to it, so sibling order in the HTML decides
            // nesting.
            GoogleTakeoutManifestItem? secondLevelFolderNode = null;
            foreach (HtmlNode? element in secondLevelDivs)
            {
                // directory should come first.
                if (element.Name.Equals("div") &&
                    element.HasClass("cell"))
                {
                    string? secondLevelFolderName
                        = GetFolderName(element);
                    // When the heading is empty, no folder is created and secondLevelFolderNode
                    // keeps the previous folder. The following col content then merges into that
                    // earlier folder, or is dropped if there is none yet.
                    if (!string.IsNullOrEmpty(secondLevelFolderName))
                    {
                        secondLevelFolderNode
                            = new GoogleTakeoutManifestItem
                            {
                                Type = GoogleTakeoutManifestItemType.Directory,
                                ChildItems =
                                    new List<GoogleTakeoutManifestItem>(),
                                Name = secondLevelFolderName,
                                Parent = takeoutManifest
                            };
                        takeoutManifest.ChildItems?.Add(
                            secondLevelFolderNode);
                    }

                    continue;
                }

                // Example: a cell titled Drive followed by a col holding a main-section named
                // a.txt and a nested cell titled Docs with its own col yields Drive\a.txt and
                // Drive\Docs under the root.
                if (element.Name.Equals("div") &&
                    element.HasClass("col") &&
                    element.HasChildNodes)
                {
                    // Files directly under second level folders.
                    AddFiles(
                        element.ChildNodes.Where(child => child.HasClass("main-section")), secondLevelFolderNode);

                    // Sub folders under second level folders.
                    IEnumerable<HtmlNode> subsequentLevelFolders
                        = GetAllSecondLevelDivs(element);

                    if (subsequentLevelFolders.Any())
                    {
                        // Recursion applies the same cell-then-col pattern one level deeper, with
                        // the current folder as the parent.
                        AddFolders(subsequentLevelFolders, secondLevelFolderNode);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the InnerText of the first descendant marked section-title-heading, untrimmed, or
        /// null when no such descendant exists.
        /// </summary>
        private static string? GetFolderName(HtmlNode? directoryFolderDiv)
        {
            if (directoryFolderDiv == null)
            {
                return null;
            }

            return directoryFolderDiv.Descendants().FirstOrDefault(
                    element => element.HasClass("section-title-heading"))
                ?.InnerText;
        }

        /// <summary>
        /// Looks either in the main-section div itself or in its first main-section child for the
        /// text of a base-4 child. When that text is null or empty, it falls back to a title
        /// child's text.
        /// </summary>
        private static string? GetFileName(HtmlNode? fileDiv)
        {
            if (fileDiv == null)
            {
                return null;
            }

            string? fileName = null;
            if (fileDiv.HasClass("main-section"))
            {
                fileName = fileDiv.ChildNodes
                    ?.FirstOrDefault(element => element.HasClass("base-4"))
                    ?.InnerText;

                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = fileDiv.ChildNodes?.FirstOrDefault(
                        element => element.HasClass("title"))?.InnerText;
                }
            }
            else if (fileDiv.ChildNodes.Any(
                element => element.HasClass("main-section")))
            {
                HtmlNode? descriptionDiv = fileDiv.ChildNodes.Where(
                    element => element.HasClass("main-section")).FirstOrDefault();
                if (descriptionDiv != null)
                {
                    fileName
                        = descriptionDiv.ChildNodes.FirstOrDefault(
                            element => element.HasClass("base-4"))?.InnerText;

                    if (string.IsNullOrEmpty(fileName))
                    {
                        fileName = descriptionDiv.ChildNodes
                            .FirstOrDefault(
                                element => element.HasClass("title"))
                            ?.InnerText;
                    }
                }
            }


            return fileName;
        }

        /// <summary>
        /// Returns the FullPath of every directory in the subtree, in pre-order. Null entries from
        /// AllDirectories and the unnamed root are skipped.
        /// </summary>
        public static List<string>? GetAllFolders(
            IGoogleTakeoutManifestItem node)
        {
            if (node == null)
            {
                return null;
            }

            List<IGoogleTakeoutManifestItem> allDirectories
                = node.AllDirectories().ToList();

            // Returns null rather than an empty list when CollectionHelpers.HasListElements
            // rejects the collected directories.
            if (!CollectionHelpers.HasListElements(allDirectories))
            {
                return null;
            }

            List<string> directories = new List<string>();

            foreach (IGoogleTakeoutManifestItem d in allDirectories)
            {
                if (d != null &&
                    !string.IsNullOrEmpty(d.Name))
                {
                    directories.Add(d.FullPath);
                }
            }

            return directories;

        }

        /// <summary>
        /// Follows the tallest chain from node (LongestPathNodes) and, among the children of every
        /// node on that chain, picks the one with the longest FullPath. Ties keep the first one
        /// found, and node itself is never a candidate. Example: a root whose child Drive holds
        /// a.txt gives the chain root, Drive, a.txt, the candidates Drive and Drive\a.txt, and the
        /// result (11, "Drive\a.txt").
        /// </summary>
        public static Tuple<int, string> GetLongestPathLength(
            IGoogleTakeoutManifestItem node)
        {
            if (node == null)
            {
                return Tuple.Create(0, string.Empty);
            }

            List<List<GoogleTakeoutManifestItem>>? longestNodes
                = node.LongestPathNodes()?.Select(element => element.ChildItems)
                    .ToList();

            if (longestNodes == null)
            {
                return Tuple.Create(0, string.Empty);
            }

            // This sentinel has an empty Name and no Parent, so its FullPath has length 0 and any
            // named child replaces it. If no node on the chain has children, the result is (0,
            // "").
            GoogleTakeoutManifestItem? longestNode
                = new GoogleTakeoutManifestItem { Name = string.Empty };

            foreach (List<GoogleTakeoutManifestItem>? nodes in longestNodes)
            {
                if (nodes == null
                    || nodes.Count == 0)
                {
                    continue;
                }

                foreach (GoogleTakeoutManifestItem? subNode in nodes)
                {
                    if (subNode.FullPath.Length
                        > longestNode.FullPath.Length)
                    {
                        longestNode = subNode;
                    }
                }
            }

            string? maxPath = longestNode?.FullPath;
            return longestNode != null ? Tuple.Create(maxPath!.Length, maxPath) : Tuple.Create(0, String.Empty);
        }
    }

    /// <summary>
    /// Tree node for one manifest entry. The parser sets Parent on creation so that paths can be
    /// built by walking upward.
    /// </summary>
    public class GoogleTakeoutManifestItem : IGoogleTakeoutManifestItem
    {

        private IGoogleTakeoutManifestItem? _parent;

        private GoogleTakeoutManifestItemType _type;

        private string? _name;

        private List<GoogleTakeoutManifestItem>? _childItems;

        public IGoogleTakeoutManifestItem? Parent
        {
            get => _parent;
            set => _parent = value;
        }

        /// <summary>
        /// A leaf, with null or empty children, has height 1; any other node is one more than its
        /// tallest child. The value is recomputed recursively on every read, so the cost grows with
        /// subtree size.
        /// </summary>
        public int Height => (this.ChildItems == null || 
                              !CollectionHelpers.HasListElements(this.ChildItems))
            ? 1
            : this.ChildItems.Max(element => element.Height) + 1;

        public GoogleTakeoutManifestItemType Type
        {
            get => _type;
            set => _type = value;
        }

        public string? Name
        {
            get => _name;
            set => _name = value;
        }

        public List<GoogleTakeoutManifestItem>? ChildItems
        {
            get => _childItems;
            set => _childItems = value;
        }

        /// <summary>
        /// Lazily yields this node, then the chain continued through the child with the greatest
        /// Height. OrderByDescending is stable, so among equal heights the first child in
        /// ChildItems wins. For a tree whose tallest branch is Drive\Docs\b.txt, the sequence is
        /// root, Drive, Docs, b.txt.
        /// </summary>
        public IEnumerable<IGoogleTakeoutManifestItem>? LongestPathNodes()
        {
            yield return this;

            List<GoogleTakeoutManifestItem>? children = ChildItems;
            GoogleTakeoutManifestItem? longestChild = children?.OrderByDescending(child => child.Height).FirstOrDefault();

            if (longestChild != null && 
                longestChild.LongestPathNodes() != null)
            {
                foreach (IGoogleTakeoutManifestItem? longest
                    in longestChild.LongestPathNodes())
                {
                    yield return longest;
                }
            }
        }
        
        public string FullPath => GetPath();

        /// <summary>
        /// Prepends ancestor names while walking upward until a parent is missing or has a null or
        /// empty name, then joins the names with backslashes. A node directly under the unnamed
        /// root returns just its Name.
        /// </summary>
        private string? GetPath()
        {
            if (this.Parent == null || 
                string.IsNullOrEmpty(this.Parent.Name))
            {
                return this.Name;
            }

            List<string?> path
                = new List<string?> { this.Name };
            path.Insert(0, this.Parent.Name);

            IGoogleTakeoutManifestItem? currentNode 
                = GetParent(this.Parent);
            while (currentNode != null &&
                   !string.IsNullOrEmpty(currentNode.Name))
            {
                path.Insert(0, currentNode.Name);
                currentNode = GetParent(currentNode);
            }

            return string.Join(@"\", path);
        }

        /// <summary>
        /// Equivalent to node?.Parent.
        /// </summary>
        private IGoogleTakeoutManifestItem? GetParent(
            IGoogleTakeoutManifestItem? node)
        {
            if (node?.Parent == null)
            {
                return null;
            }
            return node.Parent;
        }

        /// <summary>
        /// Pre-order walk that yields this node when it is a directory and a null placeholder
        /// otherwise, then recurses only into directory children. A null can therefore appear only
        /// as the first element, when called on a file, so callers must skip nulls as GetAllFolders
        /// does.
        /// </summary>
        public IEnumerable<IGoogleTakeoutManifestItem>? AllDirectories()
        {
            if (this.Type == GoogleTakeoutManifestItemType.Directory)
            {
                yield return this;
            }
            else
            {
                yield return null!;
            }

            IEnumerable<GoogleTakeoutManifestItem>? uniqueDirectories
                = this.ChildItems?.Where(
                    x => x.Type
                         == GoogleTakeoutManifestItemType.Directory);

            if (uniqueDirectories != null)
            {
                foreach (GoogleTakeoutManifestItem? dir in uniqueDirectories)
                {
                    IEnumerable<IGoogleTakeoutManifestItem>? listDirs
                        = dir.AllDirectories();
                    if (listDirs == null)
                    {
                        continue;
                    }

                    foreach (IGoogleTakeoutManifestItem? subDir in listDirs)
                    {
                        yield return subDir;
                    }
                }
            }
        }
    }
}
