/*
 * Best-effort cleanup that keeps only the newest files in a directory and logs any problem as a
 * warning instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using NLog;

namespace PoweredBy.MigrationService.Common
{
    public static class MigrationHelper
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("MigrationHelper");
        
        public static void ClenupOldestFilesFromDirectory(DirectoryInfo info, int maxFilesKeep = 5)
        {
            try
            {
                var directoryFiles = info.GetFiles().ToList();
                if (directoryFiles.Count > maxFilesKeep)
                {
                    // Files are ranked newest first by creation time (UTC), and every file after
                    // the first maxFilesKeep is deleted. With 8 files and the default of 5, the 3
                    // oldest go. Subdirectories are not touched.
                    directoryFiles.OrderByDescending(x => x.CreationTimeUtc)
                        .Skip(maxFilesKeep).ToList()
                        .ForEach(file => File.Delete(file.FullName));
                }
            }
            catch (Exception ex)
            {
                // A failure partway through leaves earlier deletions done and the remaining files
                // in place.
                Logger.Warn(ex, "Some issue on deleting files");
            }
        }
    }
}
