/*
 * Projects the migration core's TotalStatistics straight into the TotalStatisticsData domain
 * model, without going through the storage entry. Along with the per-type counters, it copies the
 * four totals and the four percentages as the core object reports them; this mapper does no
 * summing or division itself. Those eight values are set by no other mapper shown, so a
 * TotalStatisticsData built from a stored entry does not get them. Id, UpdatedOn and the Folder
 * and SiteMetadata counters are not carried.
 */
using mireza.Common.Mappers;
using mireza.Migration.Core.TotalStats;
using PoweredBy.Domain.Models.Statistics;

namespace PoweredBy.Domain.Mappers;

/// <summary>
/// As in the entry mapper, the source type is named in full to select the one in
/// mireza.Migration.Core.
/// </summary>
public class TotalStatisticsToTotalStatisticsDataMapper : IMappingService<mireza.Migration.Core.TotalStatistics, TotalStatisticsData>
{
    /// <summary>
    /// A null source throws at the first member access. The counters are value types, as the
    /// nullable entry fields they are stored into show, so they are copied once at Map time. Later
    /// changes to source reach the result only through LinkParserStats, which is assigned as it
    /// stands.
    /// </summary>
    public TotalStatisticsData Map(mireza.Migration.Core.TotalStatistics source)
    {
        // The source's Folder and SiteMetadata counters are dropped. For example, a source with
        // FolderExportSuccess = 5 yields a TotalStatisticsData with no trace of those five.
        return new TotalStatisticsData
        {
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
            TotalExportSuccess = source.TotalExportSuccess,
            TotalExportFailure = source.TotalExportFailure,
            TotalImportSuccess = source.TotalImportSuccess,
            TotalImportFailure = source.TotalImportFailure,
            ExportSuccessPercentage = source.ExportSuccessPercentage,
            ExportFailurePercentage = source.ExportFailurePercentage,
            ImportSuccessPercentage = source.ImportSuccessPercentage,
            ImportFailurePercentage = source.ImportFailurePercentage,
            LinkParserStats = source.LinkParserStats
        };
    }
}
