/*
 * Holds running totals for a migration, split by direction and item kind. For each of emails,
 * appointments, tasks, contacts, groups, documents, document folders, chat messages and other
 * items there is a success count and a failure count for export and again for import. Sizes,
 * percentages and per-second rates follow. No member computes anything, so callers must fill every
 * value themselves.
 */
namespace PoweredBy.Web.Models.Statistics
{
    using System;

    public class TotalStatisticsViewModel
    {
        public TimeSpan RunningTime { get; set; }

        public int EmailExportSuccess { get; set; }

        public int EmailExportFailure { get; set; }

        public int AppointmentExportSuccess { get; set; }

        public int AppointmentExportFailure { get; set; }

        public int TaskExportSuccess { get; set; }

        public int TaskExportFailure { get; set; }

        public int ContactExportSuccess { get; set; }

        public int ContactExportFailure { get; set; }

        public int GroupExportSuccess { get; set; }

        public int GroupExportFailure { get; set; }

        public int DocumentExportSuccess { get; set; }

        public int DocumentExportFailure { get; set; }

        public int DocumentFolderExportSuccess { get; set; }

        public int DocumentFolderExportFailure { get; set; }

        public int ChatMessageExportSuccess { get; set; }

        public int ChatMessageExportFailure { get; set; }

        public int OtherExportSuccess { get; set; }

        public int OtherExportFailure { get; set; }

        public int EmailImportSuccess { get; set; }

        public int EmailImportFailure { get; set; }

        public int AppointmentImportSuccess { get; set; }

        public int AppointmentImportFailure { get; set; }

        public int TaskImportSuccess { get; set; }

        public int TaskImportFailure { get; set; }

        public int ContactImportSuccess { get; set; }

        public int ContactImportFailure { get; set; }

        public int GroupImportSuccess { get; set; }

        public int GroupImportFailure { get; set; }

        public int DocumentImportSuccess { get; set; }

        public int DocumentImportFailure { get; set; }

        public int DocumentFolderImportSuccess { get; set; }

        public int DocumentFolderImportFailure { get; set; }

        public int ChatMessageImportSuccess { get; set; }

        public int ChatMessageImportFailure { get; set; }

        public int OtherImportSuccess { get; set; }

        public int OtherImportFailure { get; set; }

        /// <summary>
        /// These are long, unlike the int counts, so totals above about 2.1 billion still fit.
        /// </summary>
        public long SizeExported { get; set; }

        public long SizeImported { get; set; }

        /// <summary>
        /// Percentages are strings, so whoever sets them does the formatting; nothing here derives
        /// them from the counts or checks that success and failure add up to 100.
        /// </summary>
        public string ExportSuccessPercentage { get; set; }

        public string ExportFailurePercentage { get; set; }

        public string ImportSuccessPercentage { get; set; }

        public string ImportFailurePercentage { get; set; }

        /// <summary>
        /// Rates are stored as whole ints per second, so a fractional rate cannot be held.
        /// </summary>
        public int CurrentExportPerSec { get; set; }

        public int CurrentImportPerSec { get; set; }

        public int AverageExportPerSec { get; set; }

        public int AverageImportPerSec { get; set; }
    }
}
