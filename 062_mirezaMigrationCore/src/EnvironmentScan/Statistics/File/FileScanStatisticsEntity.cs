/*
 * Holds one scanned item's totals: FileScanStatistics creates it, callers fill its counters and
 * Save persists it, passing most counters as report-table parameters.
 */
using mireza.Common;
using mireza.Migration.Core.Enums;

namespace mireza.Migration.Core.EnvironmentScan.Statistics.File
{
        public class FileScanStatisticsEntity : InternalBase
        {
        public FileScanStatisticsEntity() : base()
        {
        }

        /// <summary>
        /// configurationId goes to the base constructor and id becomes Id; FileScanStatistics
        /// passes the application name as configurationId.
        /// </summary>
        public FileScanStatisticsEntity(Configuration configuration, string configurationId, string id, mireza.Common.IDbAccess dbAccess = null) : base(configuration, configurationId, dbAccess)
        {
            Id = id;
        }
        /// <summary>
        /// Not passed as a parameter by Save; it sets how many extra file rows Save inserts.
        /// </summary>
        public long TotalFileCount { get; set; }
        public long TotalFileSize { get; set; }
        public long TotalFolderCount { get; set; }
        public long TotalPermissionCount { get; set; }
        /// <summary>
        /// Nullable and not among Save's insert parameters.
        /// </summary>
        public bool? IsOverLimit { get; set; }
        public long TotalSkippedFileCount { get; set; }
        public long LimitationCount { get; set; }
        public long TotalExternalPermissionCount { get; set; }
        public long TeamFoldersCount { get; set; }
        public long TeamFilesSize { get; set; }
        public long TeamFilesCount { get; set; }
        public long OrphanedFoldersCount { get; set; }
        public long FileCountSharedExternally { get; set; }
        public long FolderCountSharedExternally { get; set; }
        public long FileCountOwnedExternally { get; set; }
        public long FolderCountOwnedExternally { get; set; }
        /// <summary>
        /// None of the library, checked-out-file and site-administrator counters is among Save's
        /// insert parameters.
        /// </summary>
        public long TotalLibraryCount { get; set; }
        public long TotalLibraryCountEmpty { get; set; }
        public long TotalLibraryCountLastModifiedOver12Months { get; set; }
        public long TotalLibraryCountVersioningEnabled { get; set; }
        public long TotalCheckOutFiles { get; set; }
        public long TotalSiteCollectionAdministrators { get; set; }        
    }
}
