using mireza.Migration.Core.TotalStats;

namespace PoweredBy.DataAccess.Models;

/// <summary>
/// The totals row of a configuration's statistics database ("TotalStatistics"): success and
/// failure counters per item type for export and import, sizes moved, the link parser figures and
/// the time of the last update. A counter the engine has not written yet is null.
/// </summary>
public class TotalStatisticEntry
{
    public string Id { get; set; }
    public int? ArchiveId { get; set; }
    public int? AppointmentExportFailure { get; set; }
    public int? AppointmentExportSuccess { get; set; }
    public int? AppointmentImportFailure { get; set; }
    public int? AppointmentImportSuccess { get; set; }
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
    public int? FolderExportSuccess { get; set; }
    public int? FolderImportFailure { get; set; }
    public int? FolderImportSuccess { get; set; }
    public int? GroupExportFailure { get; set; }
    public int? GroupExportSuccess { get; set; }
    public int? GroupImportFailure { get; set; }
    public int? GroupImportSuccess { get; set; }
    public int? GroupMemberExportFailure { get; set; }
    public int? GroupMemberExportSuccess { get; set; }
    public int? GroupMemberImportFailure { get; set; }
    public int? GroupMemberImportSuccess { get; set; }
    public int? LinkParserExportFailure { get; set; }
    public int? LinkParserExportSuccess { get; set; }
    public int? LinkParserImportFailure { get; set; }
    public int? LinkParserImportSuccess { get; set; }
    public int? NoteExportFailure { get; set; }
    public int? NoteExportSuccess { get; set; }
    public int? NoteImportFailure { get; set; }
    public int? NoteImportSuccess { get; set; }
    public int? OtherExportFailure { get; set; }
    public int? OtherExportSuccess { get; set; }
    public int? OtherImportFailure { get; set; }
    public int? OtherImportSuccess { get; set; }
    public int? SiteMetadataExportFailure { get; set; }
    public int? SiteMetadataExportSuccess { get; set; }
    public int? SiteMetadataImportFailure { get; set; }
    public int? SiteMetadataImportSuccess { get; set; }
    public int? TaskExportFailure { get; set; }
    public int? TaskExportSuccess { get; set; }
    public int? TaskImportFailure { get; set; }
    public int? TaskImportSuccess { get; set; }
    public long? SizeExported { get; set; }
    public long? SizeImported { get; set; }
    public DateTime? UpdatedOn { get; set; }
    public LinkParserStatistics LinkParserStats { get; set; }

    // The totals add the eight main item types, as the engine's TotalStatistics does; folders,
    // group members, chat messages, site metadata and link parser counts are not part of them.

    public static long CalculateTotalExportSuccess(TotalStatisticEntry entry)
    {
        if (entry == null)
        {
            return 0;
        }

        return (long)entry.EmailExportSuccess.GetValueOrDefault() +
            (long)entry.AppointmentExportSuccess.GetValueOrDefault() +
            (long)entry.ContactExportSuccess.GetValueOrDefault() +
            (long)entry.GroupExportSuccess.GetValueOrDefault() +
            (long)entry.DocumentExportSuccess.GetValueOrDefault() +
            (long)entry.OtherExportSuccess.GetValueOrDefault() +
            (long)entry.TaskExportSuccess.GetValueOrDefault() +
            (long)entry.NoteExportSuccess.GetValueOrDefault();
    }

    public static long CalculateTotalExportFailure(TotalStatisticEntry entry)
    {
        if (entry == null)
        {
            return 0;
        }

        return (long)entry.EmailExportFailure.GetValueOrDefault() +
            (long)entry.AppointmentExportFailure.GetValueOrDefault() +
            (long)entry.ContactExportFailure.GetValueOrDefault() +
            (long)entry.GroupExportFailure.GetValueOrDefault() +
            (long)entry.DocumentExportFailure.GetValueOrDefault() +
            (long)entry.OtherExportFailure.GetValueOrDefault() +
            (long)entry.TaskExportFailure.GetValueOrDefault() +
            (long)entry.NoteExportFailure.GetValueOrDefault();
    }

    public static long CalculateTotalImportSuccess(TotalStatisticEntry entry)
    {
        if (entry == null)
        {
            return 0;
        }

        return (long)entry.EmailImportSuccess.GetValueOrDefault() +
            (long)entry.AppointmentImportSuccess.GetValueOrDefault() +
            (long)entry.ContactImportSuccess.GetValueOrDefault() +
            (long)entry.GroupImportSuccess.GetValueOrDefault() +
            (long)entry.DocumentImportSuccess.GetValueOrDefault() +
            (long)entry.OtherImportSuccess.GetValueOrDefault() +
            (long)entry.TaskImportSuccess.GetValueOrDefault() +
            (long)entry.NoteImportSuccess.GetValueOrDefault();
    }

    public static long CalculateTotalImportFailure(TotalStatisticEntry entry)
    {
        if (entry == null)
        {
            return 0;
        }

        return (long)entry.EmailImportFailure.GetValueOrDefault() +
            (long)entry.AppointmentImportFailure.GetValueOrDefault() +
            (long)entry.ContactImportFailure.GetValueOrDefault() +
            (long)entry.GroupImportFailure.GetValueOrDefault() +
            (long)entry.DocumentImportFailure.GetValueOrDefault() +
            (long)entry.OtherImportFailure.GetValueOrDefault() +
            (long)entry.TaskImportFailure.GetValueOrDefault() +
            (long)entry.NoteImportFailure.GetValueOrDefault();
    }
}
