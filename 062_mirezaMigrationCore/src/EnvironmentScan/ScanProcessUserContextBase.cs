/*
 * Holds one user's scan identity and running totals: export and import names, root folder, import
 * type, and counters for files, folders, skipped files, size and permissions. It also holds a
 * status, which ScanStatusDescription turns into display text.
 */
namespace mireza.Migration.Core.EnvironmentScan
{
    public class ScanProcessUserContextBase
    {
        public ScanProcessUserContextBase() 
        {
            UserFilesCount = 0;
            UserFoldersCount = 0;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the file and folder counters start at
        /// zero before the four names are set.
        /// </summary>
        public ScanProcessUserContextBase(string exportName, string importName, string rootFolder, string importType)
            :this()
        {
            ExportName = exportName;
            ImportName = importName;
            RootFolder = rootFolder;
            ImportType = importType;
        }


        public long UserFilesCount { get; set; }

        public long UserFoldersCount { get; set; }

        public long TotalSkippedFilesCount { get; set; }

        public long TotalFileSize { get; set; }

        public long TotalPermissionCount { get; set; }

        public string ExportName { get; set; }

        public string RootFolder { get; set; }

        public string ImportName { get; set; }

        public string ImportType { get; set; }

        /// <summary>
        /// Folder to scan pthdeep
        /// </summary>
        public int FolderToScanPathDeep { get; set; }

        public enum ScanProcessStatus
        { 
            NotRun,
            Completed,
            NoData,
            Failed,
            ScanActionNotAllowed,
            ScanInterruptedMigrationLimitReached
        }

        /// <summary>
        /// An unset status reads as NotRun, because NotRun is the enum's first member and so its
        /// default value.
        /// </summary>
        public ScanProcessStatus ScanStatus { get; set; }

        public string ScanStatusDescription
        {
            get
            {
                switch (ScanStatus)
                {
                    case ScanProcessStatus.NotRun:
                        return "Not Run";
                    case ScanProcessStatus.Completed:
                        return "Completed";
                    case ScanProcessStatus.NoData:
                        return "No Data";
                    case ScanProcessStatus.Failed:
                        return "Failed";
                    // ScanActionNotAllowed and ScanInterruptedMigrationLimitReached have no case
                    // of their own, so they reach this branch and display as "Not Run".
                    default:
                        return "Not Run";
                }
            }
        }

        public bool IsZeroItems
        {
            get
            {
                // Only files, folders and skipped files are counted; size and permission totals
                // are ignored. So 0 files, 0 folders and 2 skipped files sum to 2, and the result
                // is false.
                var totalCount = UserFilesCount + UserFoldersCount + TotalSkippedFilesCount;
                return totalCount == 0;
            }
        }
    }
}
