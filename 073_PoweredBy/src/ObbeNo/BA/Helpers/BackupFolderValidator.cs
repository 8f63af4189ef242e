using System;
using System.IO;

namespace PoweredBy.BA.Helpers
{
    /// <summary>
    /// Gives the wizard a user-facing validation message when picking
    /// the database backup folder. Returns null when the path is usable.
    /// </summary>
    public static class BackupFolderValidator
    {
        /// <summary>
        /// Checks run in order and the first failure wins; a path such as "C:\NewBackups" passes
        /// when drive C:\ exists, even if the folder does not.
        /// </summary>
        public static string Validate(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return "Please specify a database backup folder.";

            if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                return "Backup folder path contains invalid characters.";

            if (!Path.IsPathRooted(path))
                return "Backup folder path must be an absolute path (e.g. 'C:\\Example-Backups').";

            // A non-empty root that does not exist is reported as a missing drive; an empty root
            // skips this check.
            var root = Path.GetPathRoot(path);
            if (!string.IsNullOrEmpty(root) && !Directory.Exists(root))
                return $"Drive '{root}' does not exist.";

            // The folder itself does not have to exist yet.
            return null;
        }
    }
}
