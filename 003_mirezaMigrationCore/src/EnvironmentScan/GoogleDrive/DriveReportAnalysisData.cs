/*
 * Marked obsolete, so each use draws a compiler warning. It extends the Google Drive totals with
 * permission lists, per-file items, differences, and counts of files and folders past a path
 * depth.
 */
using System.Collections.Generic;

namespace mireza.Migration.Core.EnvironmentScan.GoogleDrive
{
    [System.Obsolete]
    public class DriveReportAnalysisData : GoogleDriveReportAnalysisData
    {
        /// <summary>
        /// Leaves every list and sequence property null; only the base constructors run, and they
        /// create RootFolderOwner.
        /// </summary>
        public DriveReportAnalysisData() { }       

        public List<UniqueDrivePermission> UniquePermissions { get; set; }        
        public IEnumerable<DriveFileReportItem> Data { get; set; }
        public IEnumerable<DriveItemDifferences> Differences { get; set; }
        public IEnumerable<SimpleDrivePermission> Permissions { get; set; }

        public long FileCountTooDeep { get; set; }
        public long FolderCountTooDeep { get; set; }
        public long MaxPathDepth { get; set; }
    }
}
