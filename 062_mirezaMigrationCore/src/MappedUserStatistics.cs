/*
 * A plain data holder for one user's migration statistics, with no logic of its own. It keeps
 * success and failure counters for export and for import for each item kind, warning counts,
 * start, end and duration values, status fields and user identifiers. Every member is an
 * independent auto-property, so nothing here derives one value from another or checks that values
 * agree. Whoever fills the object sets each counter, and any totals, directly.
 */
namespace mireza.Migration.Core
{
    using MelveVia.Grpc.Common.Models.Enums;

    public class MappedUserStatistics
    {
        #region Public Properties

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

        public int EmailExportFailure { get; set; }

        public int EmailExportSuccess { get; set; }

        public int EmailImportFailure { get; set; }

        public int EmailImportSuccess { get; set; }

        /// <summary>
        /// Times and durations are kept as strings, so this class does no parsing or formatting,
        /// and their format is whatever the code that sets them writes.
        /// </summary>
        public string ExportDuration { get; set; }

        public string ExportEndTime { get; set; }

        public string ExportStartTime { get; set; }

        /// <summary>
        /// ExportWarning and TotalExportWarnings are separate properties with no link between them,
        /// and ImportWarning and TotalImportWarnings are the same; setting one leaves the other
        /// unchanged.
        /// </summary>
        public int ExportWarning { get; set; }

        /// <summary>
        /// Folders have failure counters only, with no matching success counters.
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

        public int SiteMetadataExportSuccess { get; set; }

        public int SiteMetadataExportFailure { get; set; }

        public int SiteMetadataImportSuccess { get; set; }

        public int SiteMetadataImportFailure { get; set; }

        /// <summary>
        /// The property shares its name with its enum type, which comes from the
        /// MelveVia.Grpc.Common.Models.Enums namespace.
        /// </summary>
        public ResultStatus ResultStatus { get; set; }

        public string SlaveId { get; set; }

        public MigrationState State { get; set; }

        public string Status { get; set; }

        public int TaskExportFailure { get; set; }

        public int TaskExportSuccess { get; set; }

        public int TaskImportFailure { get; set; }

        public int TaskImportSuccess { get; set; }

        /// <summary>
        /// The Total counters are settable values and are not computed from the per-kind counters
        /// above.
        /// </summary>
        public int TotalExportFailure { get; set; }

        public int TotalExportSuccess { get; set; }

        public int TotalExportWarnings { get; set; }

        public int TotalImportFailure { get; set; }

        public int TotalImportSuccess { get; set; }

        public int TotalImportWarnings { get; set; }

        public string UserId { get; set; }

        public string UserExportName { get; set; }

        /// <summary>
        /// Chat message counters follow the same success and failure pattern as the other item
        /// kinds.
        /// </summary>
        public int ChatMessageImportFailure { get; set; }
        public int ChatMessageImportSuccess { get; set; }
        public int ChatMessageExportFailure { get; set; }
        public int ChatMessageExportSuccess { get; set; }
        #endregion Public Properties
    }
}
