/*
 * Mutable counter bag for a migration's totals: one success and one failure count per item kind
 * (emails, appointments, contacts, chat messages, groups, documents, document folders, notes,
 * tasks, other and link-parser items), kept separately for export and import. It also holds the
 * exported and imported sizes and a nested link-parser statistics object. It has no logic: callers
 * fill or increment the properties, and every int counter starts at zero.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.TotalStats;

namespace PoweredBy.Domain.Models.Statistics
{
    public class TotalStatisticsModel
    {
        /// <summary>
        /// Export success counters; each has a matching ExportFailure property below, and the
        /// import side repeats the same pairs, so adding an item kind means adding all four
        /// properties.
        /// </summary>
        public int EmailExportSuccess { get; set; }
        public int AppointmentExportSuccess { get; set; }
        public int ContactExportSuccess { get; set; }

        public int ChatMessageExportSuccess { get; set; }

        public int GroupExportSuccess { get; set; }

        public int OtherExportSuccess { get; set; }
        public int DocumentExportSuccess { get; set; }

        public int DocumentFolderExportSuccess { get; set; }
        public int EmailExportFailure { get; set; }

        public int AppointmentExportFailure { get; set; }

        public int ContactExportFailure { get; set; }

        public int ChatMessageExportFailure { get; set; }

        public int GroupExportFailure { get; set; }
        public int OtherExportFailure { get; set; }

        public int DocumentExportFailure { get; set; }

        public int DocumentFolderExportFailure { get; set; }

        /// <summary>
        /// Stored as long, unlike the int counters, so size totals above int.MaxValue
        /// (2,147,483,647) still fit.
        /// </summary>
        public long SizeExported { get; set; }

        public int EmailImportSuccess { get; set; }
        public int AppointmentImportSuccess { get; set; }

        public int ContactImportSuccess { get; set; }

        public int ChatMessageImportSuccess { get; set; }
        public int GroupImportSuccess { get; set; }

        public int OtherImportSuccess { get; set; }

        public int DocumentImportSuccess { get; set; }

        public int DocumentFolderImportSuccess { get; set; }

        public int EmailImportFailure { get; set; }

        public int AppointmentImportFailure { get; set; }

        public int ContactImportFailure { get; set; }

        public int ChatMessageImportFailure { get; set; }

        public int GroupImportFailure { get; set; }

        public int OtherImportFailure { get; set; }

        public int DocumentImportFailure { get; set; }

        public int DocumentFolderImportFailure { get; set; }

        public int LinkParserExportSuccess { get; set; }

        public int LinkParserExportFailure { get; set; }

        public int LinkParserImportSuccess { get; set; }

        public int LinkParserImportFailure { get; set; }

        /// <summary>
        /// Initialized to an empty instance so callers can read or add to it without a null check,
        /// unless something later assigns null.
        /// </summary>
        public LinkParserStatistics LinkParserStats { get; set; } = new LinkParserStatistics();

        public long SizeImported { get; set; }

        public int NoteExportSuccess { get; set; }

        public int NoteExportFailure { get; set; }

        public int NoteImportSuccess { get; set; }

        public int NoteImportFailure { get; set; }

        public int TaskExportSuccess { get; set; }

        public int TaskExportFailure { get; set; }

        public int TaskImportSuccess { get; set; }

        public int TaskImportFailure { get; set; }
    }
}
