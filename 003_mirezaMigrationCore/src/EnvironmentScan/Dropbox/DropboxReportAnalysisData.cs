/*
 * Dropbox scan totals: the shared file report data plus counts and total size of team folders and
 * team files.
 */
namespace mireza.Migration.Core.EnvironmentScan.Dropbox
{
    public class DropboxReportAnalysisData : FileReportDataBase
    {
        public DropboxReportAnalysisData() { }
        /// <summary>
        /// Copies the base totals from data through the FileReportDataBase copy constructor; the
        /// three team values start at zero.
        /// </summary>
        public DropboxReportAnalysisData(FileReportDataBase data) : base(data) { }

        public long TeamFoldersCount { get; set; }
        public long TeamFilesSize { get; set; }
        public long TeamFilesCount { get; set; }
    }
}
