using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace mireza.Migration.FileSystem
{
    /// <summary>
    /// A top node of the file-system explorer that is no plain folder: a drive (its root
    /// directory) or one of the root folders offered beside the drives (the user's home and
    /// documents folders). Its sub-folders are listed as plain folder nodes.
    /// </summary>
    internal sealed class DriveFolderNode : FileSystemFolderExplorer.BaseFolderNode
    {
        /// <param name="isRootFolder">True for a root folder (a sub-root of the explorer), false for a drive.</param>
        public DriveFolderNode(string id, bool isRootFolder)
            : base(id, GetName(id), null, GetLastModified(id))
        {
            IsSubroot = isRootFolder;
        }

        /// <summary>True when the id is the root directory of a drive (e.g. "C:\" or "/").</summary>
        public static bool IsDrive(string id)
        {
            if (string.IsNullOrEmpty(id)) return false;
            try
            {
                var root = Path.GetPathRoot(id);
                return !string.IsNullOrEmpty(root) && string.Equals(Normalize(root), Normalize(id), StringComparison.OrdinalIgnoreCase);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>The root folders offered beside the drives: the user's home and documents folders that exist.</summary>
        public static IList<FileSystemFolderExplorer.BaseFolderNode> LoadRootFolders()
        {
            var paths = new[]
                {
                    Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
                }
                .Where(p => !string.IsNullOrEmpty(p) && Directory.Exists(p))
                .Distinct(StringComparer.OrdinalIgnoreCase);

            return paths.Select(p => (FileSystemFolderExplorer.BaseFolderNode)new DriveFolderNode(p, true)).ToList();
        }

        public override IList<FileSystemFolderExplorer.BaseFolderNode> GetSubFolders()
        {
            // The listing itself (owners, dates, errors giving an empty list) is the plain folder
            // node's.
            return new FolderNode2(Id, Name, Owner, null).GetSubFolders();
        }

        private static string Normalize(string path) => path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

        private static string GetName(string id)
        {
            if (string.IsNullOrEmpty(id)) return id;
            var name = Path.GetFileName(id.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            return string.IsNullOrEmpty(name) ? id : name;
        }

        private static DateTime? GetLastModified(string id)
        {
            try
            {
                return Directory.Exists(id) ? Directory.GetLastWriteTime(id) : (DateTime?)null;
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }
    }
}
