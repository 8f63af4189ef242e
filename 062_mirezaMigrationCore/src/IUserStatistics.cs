/*
 * Declares a per-user record of migration counters and status. It holds success and failure counts
 * for the export and import of each item kind, plus warnings, totals, start and end times,
 * durations, state and result status. It also declares methods to load, delete, increment and
 * update the record.
 */
using System;
using MelveVia.Grpc.Common.Models.Enums;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Comparison is declared against the concrete UserStatistics class, not this interface,
    /// through both the generic and the non-generic IComparable.
    /// </summary>
    public interface IUserStatistics : IComparable<UserStatistics>, IComparable
    {
        int AppointmentExportFailure { get; set; }
        int AppointmentExportSuccess { get; set; }
        int AppointmentImportFailure { get; set; }
        int AppointmentImportSuccess { get; set; }
        int ContactExportFailure { get; set; }
        int ContactExportSuccess { get; set; }
        int ContactImportFailure { get; set; }
        int ContactImportSuccess { get; set; }
        int DocumentExportFailure { get; set; }
        int DocumentExportSuccess { get; set; }
        int DocumentImportFailure { get; set; }
        int DocumentImportSuccess { get; set; }
        int EmailExportFailure { get; set; }
        int EmailExportSuccess { get; set; }
        int EmailImportFailure { get; set; }
        int EmailImportSuccess { get; set; }
        /// <summary>
        /// Times and durations are strings rather than DateTime or TimeSpan, so any parsing or
        /// formatting is left to the code that sets them.
        /// </summary>
        string ExportDuration { get; set; }
        string ExportEndTime { get; set; }
        string ExportStartTime { get; set; }
        int ExportWarning { get; set; }
        int FolderExportFailure { get; set; }
        int FolderImportFailure { get; set; }
        int GroupExportFailure { get; set; }
        int GroupExportSuccess { get; set; }
        int GroupImportFailure { get; set; }
        int GroupImportSuccess { get; set; }
        int GroupMemberExportFailure { get; set; }
        int GroupMemberExportSuccess { get; set; }
        int GroupMemberImportFailure { get; set; }
        int GroupMemberImportSuccess { get; set; }
        string ImportDuration { get; set; }
        string ImportEndTime { get; set; }
        string ImportStartTime { get; set; }
        int ImportWarning { get; set; }
        int NoteExportFailure { get; set; }
        int NoteExportSuccess { get; set; }
        int NoteImportFailure { get; set; }
        int NoteImportSuccess { get; set; }
        int OtherExportFailure { get; set; }
        int OtherExportSuccess { get; set; }
        int OtherImportFailure { get; set; }
        int OtherImportSuccess { get; set; }
        int SiteMetadataExportSuccess { get; set; }
        int SiteMetadataExportFailure { get; set; }
        int SiteMetadataImportSuccess { get; set; }
        int SiteMetadataImportFailure { get; set; }
        ResultStatus ResultStatus { get; set; }
        string SlaveId { get; set; }
        MigrationState State { get; set; }
        string Status { get; set; }
        int TaskExportFailure { get; set; }
        int TaskExportSuccess { get; set; }
        int TaskImportFailure { get; set; }
        int TaskImportSuccess { get; set; }
        /// <summary>
        /// The total counters are settable on their own; nothing in the interface derives them from
        /// the per-kind counters, so both must be kept up to date.
        /// </summary>
        int TotalExportFailure { get; set; }
        int TotalExportSuccess { get; set; }
        int TotalExportWarnings { get; set; }
        int TotalImportFailure { get; set; }
        int TotalImportSuccess { get; set; }
        int TotalImportWarnings { get; set; }
        string UserId { get; set; }

        string UserExportName { get; set; }

        int ChatMessageImportFailure { get; set; }
        int ChatMessageImportSuccess { get; set; }

        int ChatMessageExportFailure { get; set; }
        int ChatMessageExportSuccess { get; set; }

        void Delete();

        bool HasExportErrors();

        bool HasImportErrors();

        bool HasItemResults();

        void Load(string userId);

        /// <summary>
        /// The field is named by a string and amount is a long with default 1, while the counters
        /// above are int. A call such as StoreIncrement("EmailImportSuccess") names its target only
        /// as text, and the compiler does not check that string against a property.
        /// </summary>
        void StoreIncrement(String field, long amount = 1);

        void UpdateItem(String field, object value);

        /// <summary>
        /// state defaults to MigrationState.InProgress, so a call with only a message passes
        /// InProgress.
        /// </summary>
        void UpdateStatus(string message, MigrationState state = MigrationState.InProgress);
        /// <summary>
        /// amount is a long; no size counter is exposed as a property here.
        /// </summary>
        void IncrementSizeImported(long amount);
    }
}
