using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

// In mireza.Migration.Core because its caller (035 SecondaryMigrationService) imports only that of
// the migration namespaces; the class itself belongs to the SharePoint Migration API code here.
namespace mireza.Migration.Core
{
    /// <summary>
    /// Finds the SharePoint Migration API log files a migration left in a folder, so that they are
    /// sent along with the other log files. Written from the caller (the source file was missing):
    /// a file counts when its extension is one of <c>extensions</c> (all files when none are given),
    /// its name contains the configuration name (when one is given), and it was written at or after
    /// the migration's start.
    /// </summary>
    public static class MigrationApiLogFileCollector
    {
        public static IEnumerable<FileInfo> GetMigrationApiLogFiles(DirectoryInfo dir, string configurationName, DateTime migrationStartTime, IEnumerable<string> extensions)
        {
            if (dir == null || !dir.Exists)
                return Enumerable.Empty<FileInfo>();

            var wanted = new HashSet<string>(
                (extensions ?? Enumerable.Empty<string>())
                    .Where(e => !string.IsNullOrWhiteSpace(e))
                    .Select(e => e.Trim().StartsWith(".") ? e.Trim() : "." + e.Trim()),
                StringComparer.OrdinalIgnoreCase);
            var since = migrationStartTime.Kind == DateTimeKind.Unspecified
                ? DateTime.SpecifyKind(migrationStartTime, DateTimeKind.Local).ToUniversalTime()
                : migrationStartTime.ToUniversalTime();

            return dir.EnumerateFiles("*", SearchOption.TopDirectoryOnly)
                .Where(f => wanted.Count == 0 || wanted.Contains(f.Extension))
                .Where(f => string.IsNullOrEmpty(configurationName) || f.Name.IndexOf(configurationName, StringComparison.OrdinalIgnoreCase) >= 0)
                .Where(f => f.LastWriteTimeUtc >= since)
                .OrderBy(f => f.LastWriteTimeUtc)
                .ToList();
        }

        public static IEnumerable<FileInfo> GetMigrationApiLogFiles(DirectoryInfo dir, string configurationName, DateTime? migrationStartTime, IEnumerable<string> extensions)
        {
            return GetMigrationApiLogFiles(dir, configurationName, migrationStartTime ?? DateTime.MinValue, extensions);
        }
    }
}
