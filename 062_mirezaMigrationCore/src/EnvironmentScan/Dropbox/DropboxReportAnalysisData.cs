
/*
 * Holds Dropbox scan analysis totals: the shared file report figures plus team folder count, team
 * file size and team file count.
 */
namespace mireza.Migration.Core.EnvironmentScan.Dropbox
{
    public class DropboxReportAnalysisData : FileReportDataBase
    {
        public DropboxReportAnalysisData()
        {

        }

        /// <summary>
        /// Hands the given data to the base constructor and leaves the three team totals at zero.
        /// </summary>
        public DropboxReportAnalysisData(FileReportDataBase data) : base(data)
        {

        }

        public long TeamFoldersCount { get; set; }

        public long TeamFilesSize { get; set; }

        public long TeamFilesCount { get; set; }
    }
}
