using System;
using System.IO;
using mireza.Migration.Core;

namespace mireza.Migration.FileSystem
{
    /// <summary>
    /// Reads what the exporter records about a file or folder: its migration key (the version
    /// fingerprint of FileSecurityHasher, from its rights and write time) and its times, which are
    /// null where the file system cannot give them.
    /// </summary>
    internal static class FileMetadataReader
    {
        public static string GetFileMigrationKey(FileSystemInfo item, Configuration configuration)
        {
            return FileSecurityHasher.ComputeFingerprint(item, configuration);
        }

        public static DateTime? GetLastWriteTime(FileSystemInfo item) => Read(() => item.LastWriteTime);

        public static DateTime? GetCreationTime(FileSystemInfo item) => Read(() => item.CreationTime);

        private static DateTime? Read(Func<DateTime> read)
        {
            try
            {
                return read();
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
