/*
 * Defines how CsvHelper lays out one CSV row per mail scan unit: each mapping sets a column header
 * and a zero-based column position. The columns run in the order the Map calls are written, from 0
 * to 11.
 */
using CsvHelper.Configuration;
using mireza.Migration.Core.EnvironmentScan.MailScan;

namespace mireza.Migration.Core.EnvironmentScan.CsvMapping
{
    /// <summary>
    /// The scan unit csv mapping.
    /// </summary>
    public class MailReportScanUnitCsvMapping : ClassMap<MailReportScanUnit>
    {
        public MailReportScanUnitCsvMapping()
        {
            // The post-increment gives each Map call the current value and then advances it. So
            // "User Id" gets column 0 and "Total Shared Labels/Folders" gets column 11. Reordering
            // these lines reorders the CSV columns.
            int index = 0;

            Map(e => e.Name).Name("User Id").Index(index++);
            Map(e => e.TotalEmails).Name("Total E-Mails").Index(index++);
            Map(e => e.TotalArchived).Name("Total Archived E-Mails").Index(index++);
            Map(e => e.TotalEncrypted).Name("Total Encrypted E-Mails").Index(index++);
            Map(e => e.OldestItem).Name("Oldest Email").Index(index++);
            Map(e => e.NewestItem).Name("Newest Email").Index(index++);
            Map(e => e.TotalSize).Name("Total Size").Index(index++);
            Map(e => e.AverageSize).Name("Average Size").Index(index++);
            Map(e => e.LabelsOrFolders).Name("Total Labels/Folders").Index(index++);
            Map(e => e.MultipleLabelsOrFolders).Name("Total Multiple Labels/Folders").Index(index++);
            Map(e => e.FoldersUnderInbox).Name("Total Folders Under Root Mail Box").Index(index++);
            Map(e => e.SharedLabelsOrFolders).Name("Total Shared Labels/Folders").Index(index++);
        }
    }
}
