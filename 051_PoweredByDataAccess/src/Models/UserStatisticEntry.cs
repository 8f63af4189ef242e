using mireza.Migration.Core;
using mireza.Migration.Core.TotalStats;

namespace PoweredBy.DataAccess.Models;

/// <summary>
/// One row of a configuration's user statistics ("UserStatistics"): the user's state and result,
/// the secondary service that ran it, export and import times and warnings, and the success and
/// failure counters per item type. A counter the engine has not written yet is null.
/// </summary>
public class UserStatisticEntry
{
    public string UserId { get; set; }
    public string UniqueId { get; set; }
    public string UserExportName { get; set; }
    public int? ArchiveId { get; set; }
    public string SlaveId { get; set; }
    public MigrationState State { get; set; }
    public string Status { get; set; }
    public bool MigrateItemsInParallel { get; set; }
    public string ContactSyncToken { get; set; }
    public string ExportStartTime { get; set; }
    public string ExportEndTime { get; set; }
    public string ExportDuration { get; set; }
    public string ImportStartTime { get; set; }
    public string ImportEndTime { get; set; }
    public string ImportDuration { get; set; }
    public int? ExportWarning { get; set; }
    public int? ImportWarning { get; set; }
    public int? TotalImportWarnings { get; set; }
    public int? AppointmentExportFailure { get; set; }
    public int? AppointmentExportSuccess { get; set; }
    public int? AppointmentImportFailure { get; set; }
    public int? AppointmentImportSuccess { get; set; }
    public int? CalendarExportFailure { get; set; }
    public int? CalendarExportSuccess { get; set; }
    public int? CalendarImportFailure { get; set; }
    public int? CalendarImportSuccess { get; set; }
    public int? ChatMessageExportFailure { get; set; }
    public int? ChatMessageExportSuccess { get; set; }
    public int? ChatMessageImportFailure { get; set; }
    public int? ChatMessageImportSuccess { get; set; }
    public int? ContactExportFailure { get; set; }
    public int? ContactExportSuccess { get; set; }
    public int? ContactImportFailure { get; set; }
    public int? ContactImportSuccess { get; set; }
    public int? DocumentExportFailure { get; set; }
    public int? DocumentExportSuccess { get; set; }
    public int? DocumentFolderExportFailure { get; set; }
    public int? DocumentFolderExportSuccess { get; set; }
    public int? DocumentFolderImportFailure { get; set; }
    public int? DocumentFolderImportSuccess { get; set; }
    public int? DocumentImportFailure { get; set; }
    public int? DocumentImportSuccess { get; set; }
    public int? EmailExportFailure { get; set; }
    public int? EmailExportSuccess { get; set; }
    public int? EmailImportFailure { get; set; }
    public int? EmailImportSuccess { get; set; }
    public int? FolderExportFailure { get; set; }
    public int? FolderImportFailure { get; set; }
    public int? GroupExportFailure { get; set; }
    public int? GroupExportSuccess { get; set; }
    public int? GroupImportFailure { get; set; }
    public int? GroupImportSuccess { get; set; }
    public int? GroupMemberExportFailure { get; set; }
    public int? GroupMemberExportSuccess { get; set; }
    public int? GroupMemberImportFailure { get; set; }
    public int? GroupMemberImportSuccess { get; set; }
    public int? NoteExportFailure { get; set; }
    public int? NoteExportSuccess { get; set; }
    public int? NoteImportFailure { get; set; }
    public int? NoteImportSuccess { get; set; }
    public int? OtherExportFailure { get; set; }
    public int? OtherExportSuccess { get; set; }
    public int? OtherImportFailure { get; set; }
    public int? OtherImportSuccess { get; set; }
    public int? TaskExportFailure { get; set; }
    public int? TaskExportSuccess { get; set; }
    public int? TaskImportFailure { get; set; }
    public int? TaskImportSuccess { get; set; }
    public int? TotalExportFailure { get; set; }
    public int? TotalExportSuccess { get; set; }
    public int? TotalImportFailure { get; set; }
    public int? TotalImportSuccess { get; set; }
    public long? SizeExported { get; set; }
    public long? SizeImported { get; set; }
    public LinkParserStatistics LinkParserStats { get; set; }
}
