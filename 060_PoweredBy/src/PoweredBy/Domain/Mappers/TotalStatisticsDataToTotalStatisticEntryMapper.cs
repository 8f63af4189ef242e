/*
 * Converts a TotalStatisticsData back into a TotalStatisticEntry for storage, the reverse of
 * TotalStatisticEntryToTotalStatisticsDataMapper. Every value is copied straight across in one
 * object initializer, with no checks or arithmetic. Id is never set, so the new entry carries its
 * default Id and must be matched to a stored row by the caller. Neither the entry's Folder and
 * SiteMetadata counters nor the data model's totals and percentages are written. A round trip
 * through both mappers does not restore nulls: a counter stored as null comes back as zero.
 */
using mireza.Common.Mappers;
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain.Models.Statistics;

namespace PoweredBy.Domain.Mappers;

/// <summary>
/// Stateless, so a single instance can be shared across any number of calls.
/// </summary>
public class TotalStatisticsDataToTotalStatisticEntryMapper : IMappingService<TotalStatisticsData, TotalStatisticEntry>
{
    /// <summary>
    /// A null source throws NullReferenceException at the first member access; no argument check is
    /// made.
    /// </summary>
    public TotalStatisticEntry Map(TotalStatisticsData source)
    {
        // UpdatedOn is copied here, whereas the mapper from mireza.Migration.Core.TotalStatistics
        // never assigns it. LinkParserStats is assigned as it stands rather than rebuilt.
        return new TotalStatisticEntry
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
            UpdatedOn = source.UpdatedOn,
            LinkParserStats = source.LinkParserStats
        };
    }
}
