/*
 * Builds the CSV layout for mailbox report rows directly on CsvHelper's ClassMap, without the
 * shared base columns, so numbering starts at zero from a local counter. Twelve columns are always
 * mapped. The constructor flag decides, once per map instance, whether three more are appended.
 */
using mireza.Migration.Core.EnvironmentScan.MailScan;
using CsvHelper.Configuration;
using System;
using System.Linq;

namespace mireza.Migration.Core.EnvironmentScan.CsvMapping {
    public class MailReportScanUnitCsvMapping : ClassMap<MailReportScanUnit> {
        public MailReportScanUnitCsvMapping(bool showAdditionalInformation) {
            int tableIndex = 0;
            this.Map(m => m.Name).Name("Name").Index(tableIndex++);
            this.Map(m => m.TotalEmails).Name("TotalEmails").Index(tableIndex++);
            this.Map(m => m.TotalArchived).Name("TotalArchived").Index(tableIndex++);
            this.Map(m => m.TotalEncrypted).Name("TotalEncrypted").Index(tableIndex++);
            this.Map(m => m.OldestItem).Name("OldestItem").Index(tableIndex++);
            this.Map(m => m.NewestItem).Name("NewestItem").Index(tableIndex++);
            // Headers such as TotalSizeGB and AverageSizeMB name a unit, but this map only renames
            // the columns and does no scaling of the values.
            this.Map(m => m.TotalSize).Name("TotalSizeGB").Index(tableIndex++);
            this.Map(m => m.AverageSize).Name("AverageSizeMB").Index(tableIndex++);
            this.Map(m => m.LabelsOrFolders).Name("LabelsOrFolders").Index(tableIndex++);
            this.Map(m => m.MultipleLabelsOrFolders).Name("MultipleLabelsOrFolders").Index(tableIndex++);
            this.Map(m => m.FoldersUnderInbox).Name("FoldersUnderInbox").Index(tableIndex++);
            this.Map(m => m.SharedLabelsOrFolders).Name("SharedLabelsOrFolders").Index(tableIndex++);

            // The optional columns take indexes 12 to 14 because tableIndex reaches 12 after the
            // fixed columns. With the flag false, the row ends at index 11.
            if (showAdditionalInformation) {
                this.Map(m => m.MailboxType).Name("MailboxType").Index(tableIndex++);
                this.Map(m => m.HasArchiveMailbox).Name("HasArchiveMailbox").Index(tableIndex++);
                this.Map(m => m.TotalAttachmentSize).Name("TotalAttachmentSizeGB").Index(tableIndex++);
            }
        }
    }
}
