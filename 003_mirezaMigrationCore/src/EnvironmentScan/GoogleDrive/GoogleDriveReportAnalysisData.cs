/*
 * Google Drive scan totals: the shared file report data plus counts of folders and files shared or
 * owned externally and of distinct domain, external and non-owner users.
 */
namespace mireza.Migration.Core.EnvironmentScan.GoogleDrive
{
    public class GoogleDriveReportAnalysisData : FileReportDataBase
    {
        public GoogleDriveReportAnalysisData() { }
        /// <summary>
        /// Copies the base totals from data through the FileReportDataBase copy constructor; the
        /// Drive-specific counts start at zero.
        /// </summary>
        public GoogleDriveReportAnalysisData(FileReportDataBase data) : base(data) { }

        public long FolderCountSharedExternally { get; set; }
        public long FileCountSharedExternally { get; set; }
        public long FolderCountOwnedExternally { get; set; }
        public long FileCountOwnedExternally { get; set; }
        public long UniqueDomainUsers { get; set; }
        public long UniqueExternalUsers { get; set; }
        public long UsersDifferentfromOwnerCount { get; set; }

    }
}
