/*
 * Extends FileReportDataBase with SharePoint-wide totals: site collection administrators,
 * checked-out files, and library counts (all, empty, versioning enabled, last modified over 12
 * months). The totals are plain long properties with no validation and start at zero. Nothing in
 * this class adds them up, so whoever builds the report must set each one.
 */
namespace mireza.Migration.Core.EnvironmentScan.SharePoint
{
    public class SharePointReportAnalysisDatabase : FileReportDataBase
    {
        private long _totalSiteCollectionAdministrators;
        private long _totalLibraryCountLastModifiedOver12Months;
        private long _totalLibraryCountEmpty;
        private long _totalLibraryCountVersioningEnabled;
        private long _totalLibraryCount;
        private long _totalCheckedOutFiles;

        public SharePointReportAnalysisDatabase()
            : base()
        { }

        /// <summary>
        /// Passes data to the base copy constructor only; this body copies none of the SharePoint
        /// totals, so they stay zero even when data carries them.
        /// </summary>
        public SharePointReportAnalysisDatabase(FileReportDataBase data)
            : base(data)
        {
        }
        
        public long TotalSiteCollectionAdministrators
        {
            get { return _totalSiteCollectionAdministrators; }
            set { _totalSiteCollectionAdministrators = value; }
        }

        public long TotalLibraryCountLastModifiedOver12Months
        {
            get { return _totalLibraryCountLastModifiedOver12Months; }
            set { _totalLibraryCountLastModifiedOver12Months = value; }
        }

        public long TotalLibraryCountEmpty
        {
            get { return _totalLibraryCountEmpty; }
            set { _totalLibraryCountEmpty = value; }
        }

        public long TotalLibraryCountVersioningEnabled
        {
            get { return _totalLibraryCountVersioningEnabled; }
            set { _totalLibraryCountVersioningEnabled = value; }
        }

        public long TotalLibraryCount
        {
            get { return _totalLibraryCount; }
            set { _totalLibraryCount = value; }
        }

        public long TotalCheckedOutFiles
        {
            get { return _totalCheckedOutFiles; }
            set { _totalCheckedOutFiles = value; }
        }
    }
}
