/*
 * Turns the migration core's TotalStatistics into a TotalStatisticEntry for the data-access layer.
 * Besides the per-type counters it shares with TotalStatisticsData, it copies Id and the Folder
 * and SiteMetadata export and import counters, which no other mapper shown carries. Values are
 * assigned directly with no conversion, so a zero in the core object is stored as zero, never as
 * null. UpdatedOn is never assigned, and no totals or percentages are written.
 */
using mireza.Common.Mappers;
using mireza.Migration.Core.TotalStats;
using PoweredBy.DataAccess.Models;

namespace PoweredBy.Domain.Mappers;

/// <summary>
/// The fully qualified name pins the source to the TotalStatistics type in mireza.Migration.Core;
/// the TotalStats namespace is imported as well.
/// </summary>
public class TotalStatisticsToTotalStatisticEntryMapper : IMappingService<mireza.Migration.Core.TotalStatistics, TotalStatisticEntry>
{
    /// <summary>
    /// A null source throws at the first member access. Id is copied only by this mapper; the
    /// mapper from TotalStatisticsData leaves it unset.
    /// </summary>
    public TotalStatisticEntry Map(mireza.Migration.Core.TotalStatistics source)
    {
        // UpdatedOn is left at the entry's initial value, so a caller that needs a timestamp must
        // assign it after Map returns. For example, a source with FolderExportSuccess = 5 and
        // SiteMetadataImportFailure = 0 yields an entry holding 5 and 0 for those fields.
        return new TotalStatisticEntry
        {
            Id = source.Id,
            EmailExportSuccess = source.EmailExportSuccess,
            AppointmentExportSuccess = source.AppointmentExportSuccess,
            ContactExportSuccess = source.ContactExportSuccess,
            GroupExportSuccess = source.GroupExportSuccess,
            OtherExportSuccess = source.OtherExportSuccess,
            DocumentExportSuccess = source.DocumentExportSuccess,
            DocumentFolderExportSuccess = source.DocumentFolderExportSuccess,
            EmailExportFailure = source.EmailExportFailure,
            AppointmentExportFailure = source.AppointmentExportFailure,
            ContactExportFailure = source.ContactExportFailure,
            GroupExportFailure = source.GroupExportFailure,
            OtherExportFailure = source.OtherExportFailure,
            DocumentExportFailure = source.DocumentExportFailure,
            DocumentFolderExportFailure = source.DocumentFolderExportFailure,
            SizeExported = source.SizeExported,
            EmailImportSuccess = source.EmailImportSuccess,
            AppointmentImportSuccess = source.AppointmentImportSuccess,
            ContactImportSuccess = source.ContactImportSuccess,
            GroupImportSuccess = source.GroupImportSuccess,
            OtherImportSuccess = source.OtherImportSuccess,
            DocumentImportSuccess = source.DocumentImportSuccess,
            DocumentFolderImportSuccess = source.DocumentFolderImportSuccess,
            EmailImportFailure = source.EmailImportFailure,
            AppointmentImportFailure = source.AppointmentImportFailure,
            ContactImportFailure = source.ContactImportFailure,
            GroupImportFailure = source.GroupImportFailure,
            OtherImportFailure = source.OtherImportFailure,
            DocumentImportFailure = source.DocumentImportFailure,
            DocumentFolderImportFailure = source.DocumentFolderImportFailure,
            LinkParserExportSuccess = source.LinkParserExportSuccess,
            LinkParserExportFailure = source.LinkParserExportFailure,
            LinkParserImportSuccess = source.LinkParserImportSuccess,
            LinkParserImportFailure = source.LinkParserImportFailure,
            FolderExportSuccess = source.FolderExportSuccess,
            FolderExportFailure = source.FolderExportFailure,
            FolderImportSuccess = source.FolderImportSuccess,
            FolderImportFailure = source.FolderImportFailure,
            SizeImported = source.SizeImported,
            TaskExportSuccess = source.TaskExportSuccess,
            TaskExportFailure = source.TaskExportFailure,
            TaskImportSuccess = source.TaskImportSuccess,
            TaskImportFailure = source.TaskImportFailure,
            NoteExportSuccess = source.NoteExportSuccess,
            NoteExportFailure = source.NoteExportFailure,
            NoteImportSuccess = source.NoteImportSuccess,
            NoteImportFailure = source.NoteImportFailure,
            GroupMemberExportSuccess = source.GroupMemberExportSuccess,
            GroupMemberExportFailure = source.GroupMemberExportFailure,
            GroupMemberImportSuccess = source.GroupMemberImportSuccess,
            GroupMemberImportFailure = source.GroupMemberImportFailure,
            ChatMessageExportSuccess = source.ChatMessageExportSuccess,
            ChatMessageExportFailure = source.ChatMessageExportFailure,
            ChatMessageImportSuccess = source.ChatMessageImportSuccess,
            ChatMessageImportFailure = source.ChatMessageImportFailure,
            SiteMetadataExportSuccess = source.SiteMetadataExportSuccess,
            SiteMetadataExportFailure = source.SiteMetadataExportFailure,
            SiteMetadataImportSuccess = source.SiteMetadataImportSuccess,
            SiteMetadataImportFailure = source.SiteMetadataImportFailure,
            LinkParserStats = source.LinkParserStats
        };
    }
}
