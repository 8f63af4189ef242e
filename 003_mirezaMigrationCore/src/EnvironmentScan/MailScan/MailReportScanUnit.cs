/*
 * A flat per-user report row: counts stay as numbers, while dates and sizes are kept as already
 * formatted strings.
 */
namespace mireza.Migration.Core.EnvironmentScan.MailScan
{
    public class MailReportScanUnit
    {
        public string Name { get; set; }

        public long TotalEmails { get; set; }

        public long TotalArchived { get; set; }

        public long TotalEncrypted { get; set; }

        /// <summary>
        /// The text form is chosen by whatever code fills the row.
        /// </summary>
        public string OldestItem { get; set; }

        public string NewestItem { get; set; }

        public string TotalSize { get; set; }

        public string AverageSize { get; set; }

        public long LabelsOrFolders { get; set; }

        public long ReservedLabelsOrFolders { get; set; }

        public long SharedLabelsOrFolders { get; set; }

        public long MultipleLabelsOrFolders { get; set; }

        public long FoldersUnderInbox { get; set; }
    }
}
