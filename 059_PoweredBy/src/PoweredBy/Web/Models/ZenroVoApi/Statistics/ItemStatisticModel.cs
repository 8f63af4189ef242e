/*
 * Holds one migrated item's statistics: overall import and export totals, and success and failure
 * counts for each kind (appointments, contacts, documents, document folders, folders, groups,
 * group members, notes, tasks, emails, chat messages and others). It also carries timings,
 * imported size and migration state. Counters are plain ints that read zero when unset. Start
 * times, end times and durations are strings, so whatever fills them sets their format.
 */
using System;

namespace PoweredBy.Web.Models.ZenroVoApi.Statistics
{
    public class ItemStatisticModel
    {
        public string ItemId { get; set; }

        /// <summary>
        /// JsonIgnore keeps ConfigurationId out of Newtonsoft.Json output and input, so API clients
        /// neither see nor set it through that serializer.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Guid ConfigurationId { get; set; }
        public int TotalImportSuccess { get; set; }
        public int TotalImportFailure { get; set; }
        public int TotalExportSuccess { get; set; }
        public int TotalExportFailure { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// A long, so imported sizes beyond int's limit of about 2.1 billion still fit.
        /// </summary>
        public long SizeImported { get; set; }
        public mireza.Migration.Core.MigrationState State { get; set; }
        public string SlaveId { get; set; }
        public int AppointmentExportFailure { get; set; }
        public int AppointmentExportSuccess { get; set; }
        public int AppointmentImportFailure { get; set; }
        public int AppointmentImportSuccess { get; set; }
        public int ContactExportFailure { get; set; }
        public int ContactExportSuccess { get; set; }
        public int ContactImportFailure { get; set; }
        public int ContactImportSuccess { get; set; }
        public int DocumentExportFailure { get; set; }
        public int DocumentExportSuccess { get; set; }
        public int DocumentImportFailure { get; set; }
        public int DocumentImportSuccess { get; set; }
        public int DocumentFolderExportFailure { get; set; }
        public int DocumentFolderExportSuccess { get; set; }
        public int DocumentFolderImportFailure { get; set; }
        public int DocumentFolderImportSuccess { get; set; }
        public int EmailExportFailure { get; set; }
        public int EmailExportSuccess { get; set; }
        public int EmailImportFailure { get; set; }
        public int EmailImportSuccess { get; set; }
        public string ExportDuration { get; set; }
        public string ExportEndTime { get; set; }
        public string ExportStartTime { get; set; }
        /// <summary>
        /// A single warning count per direction, with no split by kind.
        /// </summary>
        public int ExportWarning { get; set; }
        /// <summary>
        /// Folders have only failure counts, with no success counterparts, while document folders
        /// have both.
        /// </summary>
        public int FolderExportFailure { get; set; }
        public int FolderImportFailure { get; set; }
        public int GroupExportFailure { get; set; }
        public int GroupExportSuccess { get; set; }
        public int GroupImportFailure { get; set; }
        public int GroupImportSuccess { get; set; }
        public int GroupMemberExportFailure { get; set; }
        public int GroupMemberExportSuccess { get; set; }
        public int GroupMemberImportFailure { get; set; }
        public int GroupMemberImportSuccess { get; set; }
        public string ImportDuration { get; set; }
        public string ImportEndTime { get; set; }
        public string ImportStartTime { get; set; }
        public int ImportWarning { get; set; }
        public int NoteExportFailure { get; set; }
        public int NoteExportSuccess { get; set; }
        public int NoteImportFailure { get; set; }
        public int NoteImportSuccess { get; set; }
        public int OtherExportFailure { get; set; }
        public int OtherExportSuccess { get; set; }
        public int OtherImportFailure { get; set; }
        public int OtherImportSuccess { get; set; }
        public int TaskExportFailure { get; set; }
        public int TaskExportSuccess { get; set; }
        public int TaskImportFailure { get; set; }
        public int TaskImportSuccess { get; set; }
        /// <summary>
        /// Kept apart from ImportWarning; nothing in this model ties the two together.
        /// </summary>
        public int TotalImportWarnings { get; set; }
        /// <summary>
        /// Chat message counters, like the other per-kind ones, are independent fields; nothing
        /// here adds them into the totals.
        /// </summary>
        public int ChatMessageImportFailure { get; set; }
        public int ChatMessageImportSuccess { get; set; }
        public int ChatMessageExportFailure { get; set; }
        public int ChatMessageExportSuccess { get; set; }
    }
}
