using System;
using System.IO;

namespace mireza.Migration.FileSystem
{
    /// <summary>
    /// What the file-system exporter and scanner read from a file or folder: its name (a drive
    /// root keeps its path, e.g. "C:\") and its times, which fall back to DateTime.MinValue where
    /// the file system cannot give them.
    /// </summary>
    internal static class FileSystemInfoExtensions
    {
        public static string GetName(this FileSystemInfo item)
        {
            return string.IsNullOrEmpty(item.Name) ? item.FullName : item.Name;
        }

        public static DateTime GetLastModified(this FileSystemInfo item) => Read(() => item.LastWriteTime);

        public static DateTime GetCreationTime(this FileSystemInfo item) => Read(() => item.CreationTime);

        public static DateTime GetFileCreatedDate(this FileInfo file) => Read(() => file.CreationTime);

        public static DateTime GetFileLastModifiedDate(this FileInfo file) => Read(() => file.LastWriteTime);

        private static DateTime Read(Func<DateTime> read)
        {
            try
            {
                return read();
            }
            catch (IOException)
            {
                return DateTime.MinValue;
            }
            catch (UnauthorizedAccessException)
            {
                return DateTime.MinValue;
            }
        }
    }
}
