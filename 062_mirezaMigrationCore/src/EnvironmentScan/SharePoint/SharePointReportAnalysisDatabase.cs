/*
 * Extends FileReportDataBase with SharePoint totals: site collection administrators, checked-out
 * files, and library counts (all, empty, versioning-enabled, last modified over 12 months). The
 * second constructor passes existing data to the base copy constructor.
 */
using CsvHelper.Configuration.Attributes;

namespace mireza.Migration.Core.EnvironmentScan.SharePoint
{
    public class SharePointReportAnalysisDatabase : FileReportDataBase
    {
        public SharePointReportAnalysisDatabase() { } 

        public SharePointReportAnalysisDatabase(FileReportDataBase data) : base(data) { }

        public long TotalSiteCollectionAdministrators { get; set; }

        public long TotalLibraryCountLastModifiedOver12Months { get; set; }

        public long TotalLibraryCountEmpty { get; set; }

        public long TotalLibraryCountVersioningEnabled { get; set; }

        public long TotalLibraryCount { get; set; }

        public long TotalCheckedOutFiles { get; set; }
    }
}
