/*
 * Converts a stored TotalStatisticEntry, whose counters are nullable, into the TotalStatisticsData
 * domain model. One Map call builds the result in a single object initializer and unwraps each
 * counter with GetValueOrDefault. A null counter therefore reads as zero, and a null UpdatedOn
 * reads as the default value of its type. Id and the entry's Folder and SiteMetadata counters are
 * not carried over. The totals and percentages of TotalStatisticsData are not set here, so they
 * keep whatever the type gives them by default. The class holds no state, so one instance can
 * serve any number of calls.
 */
using mireza.Common.Mappers;
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain.Models.Statistics;

namespace PoweredBy.Domain.Mappers;

/// <summary>
/// Implements the IMappingService contract for the entry-to-data direction;
/// TotalStatisticsDataToTotalStatisticEntryMapper implements the reverse direction.
/// </summary>
public class TotalStatisticEntryToTotalStatisticsDataMapper : IMappingService<TotalStatisticEntry, TotalStatisticsData>
{
    /// <summary>
    /// Expects a non-null source; a null source throws NullReferenceException at its first member
    /// access. For example, an entry stored with EmailExportSuccess = null and EmailExportFailure =
    /// 3 yields 0 and 3 in the result, so callers cannot tell a missing counter from a true zero.
    /// </summary>
    public TotalStatisticsData Map(TotalStatisticEntry source)
    {
        // LinkParserStats is the only member assigned without GetValueOrDefault. It passes through
        // as it stands, so if it is a reference type, the entry and the result share the same
        // object.
        return new TotalStatisticsData
        {
            EmailExportSuccess = source.EmailExportSuccess.GetValueOrDefault(),
            AppointmentExportSuccess = source.AppointmentExportSuccess.GetValueOrDefault(),
            ContactExportSuccess = source.ContactExportSuccess.GetValueOrDefault(),
            GroupExportSuccess = source.GroupExportSuccess.GetValueOrDefault(),
            OtherExportSuccess = source.OtherExportSuccess.GetValueOrDefault(),
            DocumentExportSuccess = source.DocumentExportSuccess.GetValueOrDefault(),
            DocumentFolderExportSuccess = source.DocumentFolderExportSuccess.GetValueOrDefault(),
            EmailExportFailure = source.EmailExportFailure.GetValueOrDefault(),
            AppointmentExportFailure = source.AppointmentExportFailure.GetValueOrDefault(),
            ContactExportFailure = source.ContactExportFailure.GetValueOrDefault(),
            GroupExportFailure = source.GroupExportFailure.GetValueOrDefault(),
            OtherExportFailure = source.OtherExportFailure.GetValueOrDefault(),
            DocumentExportFailure = source.DocumentExportFailure.GetValueOrDefault(),
            DocumentFolderExportFailure = source.DocumentFolderExportFailure.GetValueOrDefault(),
            SizeExported = source.SizeExported.GetValueOrDefault(),
            EmailImportSuccess = source.EmailImportSuccess.GetValueOrDefault(),
            AppointmentImportSuccess = source.AppointmentImportSuccess.GetValueOrDefault(),
            ContactImportSuccess = source.ContactImportSuccess.GetValueOrDefault(),
            GroupImportSuccess = source.GroupImportSuccess.GetValueOrDefault(),
            OtherImportSuccess = source.OtherImportSuccess.GetValueOrDefault(),
            DocumentImportSuccess = source.DocumentImportSuccess.GetValueOrDefault(),
            DocumentFolderImportSuccess = source.DocumentFolderImportSuccess.GetValueOrDefault(),
            EmailImportFailure = source.EmailImportFailure.GetValueOrDefault(),
            AppointmentImportFailure = source.AppointmentImportFailure.GetValueOrDefault(),
            ContactImportFailure = source.ContactImportFailure.GetValueOrDefault(),
            GroupImportFailure = source.GroupImportFailure.GetValueOrDefault(),
            OtherImportFailure = source.OtherImportFailure.GetValueOrDefault(),
            DocumentImportFailure = source.DocumentImportFailure.GetValueOrDefault(),
            DocumentFolderImportFailure = source.DocumentFolderImportFailure.GetValueOrDefault(),
            LinkParserExportSuccess = source.LinkParserExportSuccess.GetValueOrDefault(),
            LinkParserExportFailure = source.LinkParserExportFailure.GetValueOrDefault(),
            LinkParserImportSuccess = source.LinkParserImportSuccess.GetValueOrDefault(),
            LinkParserImportFailure = source.LinkParserImportFailure.GetValueOrDefault(),
            SizeImported = source.SizeImported.GetValueOrDefault(),
            TaskExportSuccess = source.TaskExportSuccess.GetValueOrDefault(),
            TaskExportFailure = source.TaskExportFailure.GetValueOrDefault(),
            TaskImportSuccess = source.TaskImportSuccess.GetValueOrDefault(),
            TaskImportFailure = source.TaskImportFailure.GetValueOrDefault(),
            NoteExportSuccess = source.NoteExportSuccess.GetValueOrDefault(),
            NoteExportFailure = source.NoteExportFailure.GetValueOrDefault(),
            NoteImportSuccess = source.NoteImportSuccess.GetValueOrDefault(),
            NoteImportFailure = source.NoteImportFailure.GetValueOrDefault(),
            GroupMemberExportSuccess = source.GroupMemberExportSuccess.GetValueOrDefault(),
            GroupMemberExportFailure = source.GroupMemberExportFailure.GetValueOrDefault(),
            GroupMemberImportSuccess = source.GroupMemberImportSuccess.GetValueOrDefault(),
            GroupMemberImportFailure = source.GroupMemberImportFailure.GetValueOrDefault(),
            ChatMessageExportSuccess = source.ChatMessageExportSuccess.GetValueOrDefault(),
            ChatMessageExportFailure = source.ChatMessageExportFailure.GetValueOrDefault(),
            ChatMessageImportSuccess = source.ChatMessageImportSuccess.GetValueOrDefault(),
            ChatMessageImportFailure = source.ChatMessageImportFailure.GetValueOrDefault(),
            UpdatedOn = source.UpdatedOn.GetValueOrDefault(),
            LinkParserStats = source.LinkParserStats
        };
    }
}
