namespace mireza.Migration.Core
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    using System.IO;
    using System.Linq;

    /// <summary>
    /// Helper methods for dealing with paths and path parts.
    /// </summary>
    public class PathHelper
    {
        /// <summary>The parent id given to items that stand at the root of a library.</summary>
        public const string RootLevelParentPath = "/";

        #region Public Methods

        /// <summary>
        /// Get the parts of a path normalizing based on the last / present in the path.
        /// </summary>
        /// <param name="path">The path to be decomposed.</param>
        /// <param name="firstPart">The first half of the path which starts before the last '/' in the path.</param>
        /// <param name="lastPart">The part after the last '/' in the path.</param>
        public static void GetPathParts(string path, out string firstPart, out string lastPart)
        {
            // Only '/' counts as a separator; '\' stays part of the segment.
            var index = path.LastIndexOf('/');

            if (index != -1)
            {
                firstPart = path.Substring(0, index);
                lastPart = path.Substring(index + 1);
            }
            else
            {
                // With no '/', the whole path is the first part and lastPart is null, not empty.
                firstPart = path;
                lastPart = null;
            }
        }

        /// <summary>
        /// Gets the parent path meaning the segments of a path less the last segment after a '/' less any preceeding or
        /// trailing '/'.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="parent"></param>
        public static void GetParentPathTrimmed(string path, out string parent)
        {
            // Leading and trailing slashes go first so "/a/b/" yields "a", not "/a/b".
            path = path?.Trim('/');
            var index = path?.LastIndexOf('/');
            // Null input or a single segment gives an empty parent, never null.
            if (index != null && index != -1)
            {
                parent = path.Substring(0, (int)index);
            }
            else
            {
                parent = string.Empty;
            }
        }

        /// <summary>
        /// GetFolderDepth
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static int GetFolderDepth(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return 0;
            }

            // A lone separator or '/' is the root, depth 0.
            if (path.Equals(Path.DirectorySeparatorChar.ToString()) || path.Equals("/"))
            {
                return 0;
            }

            // The trailing '/' is trimmed so "a/b/" and "a/b" count the same.
            path = path.TrimEnd('/');
            // A leading separator is added when missing so the first segment counts too; "a/b"
            // becomes "/a/b", depth 2.
            path = !path.StartsWith("/")
                ? "/" + path
                : path;
            var depth = 0;
            var index = 0;
            // Counts '/' only, so the added prefix is always a '/'.
            while ((index = path.IndexOf('/', index)) != -1)
            {
                index++;
                depth++;
            }

            return depth;
        }

        /// <summary>
        /// GetPathSegments
        /// </summary>
        /// <param name="path"></param>
        public static string[] GetPathSegments(string path)
        {
            // Empty or null returns one empty segment, never an empty array.
            if (string.IsNullOrEmpty(path))
            {
                return new string[] { string.Empty };
            }

            // With no separator the path is a single segment and is returned whole.
            if (!path.Contains(Path.DirectorySeparatorChar))
            {
                return new string[] { path };
            }

            // Empty entries are dropped, so doubled, leading and trailing separators add no blank
            // segments.
            return path.Split(new string[] { Path.DirectorySeparatorChar.ToString() }, System.StringSplitOptions.RemoveEmptyEntries);
        }

        #endregion
    }
}
