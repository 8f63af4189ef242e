/*
 * Writes a migration report as HTML text into a single file opened on construction. A caller picks
 * one of two entry points: the per-user report, which writes one user's status, counters and item
 * result tables, or the full report, which writes a table of contents, the configuration
 * ("pre-flight") sections, the overall counters and one statistics row per user. Both entry points
 * write sequentially through the same StreamWriter, so the order of the helper calls is the order
 * of sections in the output. The instance is meant to write one report and then be disposed so the
 * buffered text reaches the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Report;
using System.Linq;

/// <summary>
/// Owns one StreamWriter for its whole lifetime. Every public write method appends to that same
/// stream, so calling both report methods on one instance would put two HTML documents into one
/// file.
/// </summary>
internal sealed class MigrationReportWriter : IDisposable
{
    /// <summary>
    /// Shared by every method. The formatting helpers (AddHtmlHeader, OpenTable,
    /// AddBasicOverviewRow and so on) are called on it as extension-style calls, so all output goes
    /// through this one writer in call order.
    /// </summary>
    private readonly StreamWriter _textWriter;

    /// <summary>
    /// new StreamWriter(string) creates the file or overwrites an existing one, and throws if the
    /// path is invalid or cannot be opened. Nothing is written until a report method runs.
    /// </summary>
    public MigrationReportWriter(string filePath)
    {
        _textWriter = new StreamWriter(filePath);
    }

    /// <summary>
    /// Builds the single-user report from the HTML header, the user header, the user detail
    /// sections and the footer, in that order. Only configuration, exportDate, userStatistics,
    /// exportResults, importResults and reportTitle feed the output here.
    /// </summary>
    public void WriteUserReport(
        Configuration configuration, 
        string exportDate, 
        TotalStatistics generalStatistics, 
        UserStatistics userStatistics,
        Dictionary<string, List<ItemResultExport>> exportResults, 
        Dictionary<string, List<ItemResultImport>> importResults, 
        string processStartTime, 
        string processEndTime, 
        string reportFilePath, 
        string reportTitle)
    {
        // The HTML header must come first, because everything written after it forms the document
        // body.
        _textWriter.AddHtmlHeader();
        // The custom image path and title come from the configuration, and the user id from the
        // statistics object. The caller's reportTitle is passed separately.
        _textWriter.AddUserReportHeader(configuration.CustomImagePath, configuration.CustomReportTitle, exportDate, userStatistics.UserId, reportTitle);

        // Writes the status and configuration tables, then the export detail block, then the
        // import detail block for this user.
        AddUserDetails(configuration, exportResults, importResults, userStatistics);

        // The footer is written last, so a report method that throws midway leaves the file
        // without it.
        _textWriter.AddFooter(reportTitle);
    }

    /// <summary>
    /// Builds the multi-user report. The sequence is header, table of contents, pre-flight
    /// configuration, overall overview, then the per-user statistics table, then the footer.
    /// </summary>
    public void WriteFullReport(
        Configuration configuration, 
        string exportDate, 
        TotalStatistics generalStatistics, 
        List<UserStatistics> userStatistics, 
        Dictionary<string, List<ItemResultExport>> exportResults, 
        Dictionary<string, List<ItemResultImport>> importResults, 
        string processStartTime, 
        string processEndTime, 
        string migrationDuration, 
        string customReportTitle, 
        string reportTitle,
        ReportType reportType)
    {
        // Same first step as the user report, so both report kinds start with an identical HTML
        // header.
        _textWriter.AddHtmlHeader();
        // The header gets the title from configuration.CustomReportTitle, while the table of
        // contents below gets the customReportTitle parameter. The two can differ if the caller
        // passes different values.
        _textWriter.AddFullReportHeader(configuration.CustomReportTitle, configuration.CustomImagePath, exportDate, reportTitle);
        // The table of contents receives the full user list and the report type, so it is written
        // before any section it lists.
        _textWriter.AddTocPage(userStatistics, customReportTitle, reportTitle, reportType);

        // Sections follow in this fixed order: configuration first, then totals, then per-user
        // rows.
        AddHtmlReportPreFlight(configuration);
        // userStatistics is passed only so the overview can show how many users were processed.
        AddGeneralOverview(generalStatistics, processStartTime, processEndTime, migrationDuration, userStatistics);
        AddGeneralUserStatistics(userStatistics);

        _textWriter.AddFooter(reportTitle);
    }

    /// <summary>
    /// Writes one content block holding a single two-column table of overall results. The rows are
    /// the run status, the user count, the duration, four counters per item kind (export success,
    /// import success, export failure, import failure), percentages, sizes and times.
    /// </summary>
    private void AddGeneralOverview(
        TotalStatistics generalStatistics, 
        string processStartTime, 
        string processEndTime, 
        string migrationDuration, 
        List<UserStatistics> spStatistics)
    {
        // Opens the section that CloseContentBlock at the end of this method closes. Every Open
        // call here has a matching Close so the HTML stays nested.
        _textWriter.OpenContentBlock(LocalizationKeysConstants.GENERAL_OVERVIEW, LocalizationKeysConstants.GENERAL_OVERVIEW_TEXT);

        // Intro text is written before the title row and the table, so it appears above them.
        _textWriter.AddText(LocalizationKeysConstants.GENERAL_OVERVIEW_CALCULATED_INFORMATION_TEXT);

        _textWriter.AddBasicTitleRow(LocalizationKeysConstants.GENERAL_OVERVIEW_CALCULATED_INFORMATION);

        // All the rows below go into this one table, which CloseTable closes after the end time.
        _textWriter.OpenTable();
        // Reads the shared static Controller.Stop at the moment the report is written. If it is
        // set the status shows the user-abort text, otherwise the success text.
        _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.STATUS, Controller.Stop ? LocalizationKeysConstants.STATUS_USER_ABORT : LocalizationKeysConstants.STATUS_SUCCESS);
        // Counts the entries in the list, not distinct users. A list of 3 statistics objects shows
        // "3".
        _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.USER_SYNCED, spStatistics.Count.ToString());
        _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.MIGRATION_DURATION, migrationDuration);

        // The item kinds follow one pattern: export success, import success, export failure,
        // import failure. Mail, appointment, task, note, contact, group, group member, document,
        // chat message and other each get one block of four rows.
        _textWriter.AddBasicOverviewRow(LocalizationReportingMailKeysConstants.REPORT_OVERVIEW_EXPORT_EMAIL_SUCCESS_MESSAGES_TEXT, generalStatistics.EmailExportSuccess.ToString());
        _textWriter.AddBasicOverviewRow(LocalizationReportingMailKeysConstants.REPORT_OVERVIEW_IMPORT_EMAIL_SUCCESS_MESSAGES_TEXT, generalStatistics.EmailImportSuccess.ToString());
        _textWriter.AddBasicOverviewRow(LocalizationReportingMailKeysConstants.REPORT_OVERVIEW_EXPORT_EMAIL_FAILED_TEXT, generalStatistics.EmailExportFailure.ToString());
        _textWriter.AddBasicOverviewRow(LocalizationReportingMailKeysConstants.REPORT_OVERVIEW_IMPORT_EMAIL_FAILED_TEXT, generalStatistics.EmailImportFailure.ToString());

        _textWriter.AddBasicOverviewRow(LocalizationReportingCalendarKeysConstants.REPORT_OVERVIEW_EXPORT_APPOINTMENT_SUCCESS_TEXT, generalStatistics.AppointmentExportSuccess.ToString());
        _textWriter.AddBasicOverviewRow(LocalizationReportingCalendarKeysConstants.REPORT_OVERVIEW_IMPORT_APPOINTMENT_SUCCESS_TEXT, generalStatistics.AppointmentImportSuccess.ToString());
        _textWriter.AddBasicOverviewRow(LocalizationReportingCalendarKeysConstants.REPORT_OVERVIEW_EXPORT_APPOINTMENT_FAILED_TEXT, generalStatistics.AppointmentExportFailure.ToString());
        _textWriter.AddBasicOverviewRow(LocalizationReportingCalendarKeysConstants.REPORT_OVERVIEW_IMPORT_APPOINTMENT_FAILED_TEXT, generalStatistics.AppointmentImportFailure.ToString());

        _textWriter.AddBasicOverviewRow(LocalizationReportingTaskKeysConstants.REPORT_OVERVIEW_EXPORT_TASK_SUCCESS_TEXT, generalStatistics.TaskExportSuccess.ToString());
        _textWriter.AddBasicOverviewRow(LocalizationReportingTaskKeysConstants.REPORT_OVERVIEW_IMPORT_TASK_SUCCESS_TEXT, generalStatistics.TaskImportSuccess.ToString());
        _textWriter.AddBasicOverviewRow(LocalizationReportingTaskKeysConstants.REPORT_OVERVIEW_EXPORT_TASK_FAILED_TEXT, generalStatistics.TaskExportFailure.ToString());
        _textWriter.AddBasicOverviewRow(LocalizationReportingTaskKeysConstants.REPORT_OVERVIEW_IMPORT_TASK_FAILED_TEXT, generalStatistics.TaskImportFailure.ToString());

        _textWriter.AddBasicOverviewRow(LocalizationReportingNoteKeysConstants.REPORT_OVERVIEW_EXPORT_NOTE_SUCCESS_TEXT, generalStatistics.NoteExportSuccess.ToString());
        _textWriter.AddBasicOverviewRow(LocalizationReportingNoteKeysConstants.REPORT_OVERVIEW_IMPORT_NOTE_SUCCESS_TEXT, generalStatistics.NoteImportSuccess.ToString());
        _textWriter.AddBasicOverviewRow(LocalizationReportingNoteKeysConstants.REPORT_OVERVIEW_EXPORT_NOTE_FAILED_TEXT, generalStatistics.NoteExportFailure.ToString());
        _textWriter.AddBasicOverviewRow(LocalizationReportingNoteKeysConstants.REPORT_OVERVIEW_IMPORT_NOTE_FAILED_TEXT, generalStatistics.NoteImportFailure.ToString());

        _textWriter.AddBasicOverviewRow(LocalizationReportingContactKeysConstants.REPORT_OVERVIEW_EXPORT_CONTACT_SUCCESS_TEXT, generalStatistics.ContactExportSuccess.ToString());
        _textWriter.AddBasicOverviewRow(LocalizationReportingContactKeysConstants.REPORT_OVERVIEW_IMPORT_CONTACT_SUCCESS_TEXT, generalStatistics.ContactImportSuccess.ToString());
        _textWriter.AddBasicOverviewRow(LocalizationReportingContactKeysConstants.REPORT_OVERVIEW_EXPORT_CONTACT_FAILED_TEXT, generalStatistics.ContactExportFailure.ToString());
        _textWriter.AddBasicOverviewRow(LocalizationReportingContactKeysConstants.REPORT_OVERVIEW_IMPORT_CONTACT_FAILED_TEXT, generalStatistics.ContactImportFailure.ToString());

        _textWriter.AddBasicOverviewRow(LocalizationReportingGroupKeysConstants.REPORT_OVERVIEW_EXPORT_CONTACTGROUP_SUCCESS_TEXT, generalStatistics.GroupExportSuccess.ToString());
        _textWriter.AddBasicOverviewRow(LocalizationReportingGroupKeysConstants.REPORT_OVERVIEW_IMPORT_CONTACTGROUP_SUCCESS_TEXT, generalStatistics.GroupImportSuccess.ToString());
        _textWriter.AddBasicOverviewRow(LocalizationReportingGroupKeysConstants.REPORT_OVERVIEW_EXPORT_CONTACTGROUP_FAILED_TEXT, generalStatistics.GroupExportFailure.ToString());
        _textWriter.AddBasicOverviewRow(LocalizationReportingGroupKeysConstants.REPORT_OVERVIEW_IMPORT_CONTACTGROUP_FAILED_TEXT, generalStatistics.GroupImportFailure.ToString());

        _textWriter.AddBasicOverviewRow(LocalizationReportingGroupMemberKeysConstants.REPORT_OVERVIEW_EXPORT_GROUPMEMBER_SUCCESS_TEXT, generalStatistics.GroupMemberExportSuccess.ToString());
        _textWriter.AddBasicOverviewRow(LocalizationReportingGroupMemberKeysConstants.REPORT_OVERVIEW_IMPORT_GROUPMEMBER_SUCCESS_TEXT, generalStatistics.GroupMemberImportSuccess.ToString());
        _textWriter.AddBasicOverviewRow(LocalizationReportingGroupMemberKeysConstants.REPORT_OVERVIEW_EXPORT_GROUPMEMBER_FAILED_TEXT, generalStatistics.GroupMemberExportFailure.ToString());
        _textWriter.AddBasicOverviewRow(LocalizationReportingGroupMemberKeysConstants.REPORT_OVERVIEW_IMPORT_GROUPMEMBER_FAILED_TEXT, generalStatistics.GroupMemberImportFailure.ToString());

        _textWriter.AddBasicOverviewRow(LocalizationReportingDocumentKeysConstants.REPORT_OVERVIEW_EXPORT_DOCUMENT_SUCCESS_TEXT, generalStatistics.DocumentExportSuccess.ToString());
        _textWriter.AddBasicOverviewRow(LocalizationReportingDocumentKeysConstants.REPORT_OVERVIEW_IMPORT_DOCUMENT_SUCCESS_TEXT, generalStatistics.DocumentImportSuccess.ToString());
        _textWriter.AddBasicOverviewRow(LocalizationReportingDocumentKeysConstants.REPORT_OVERVIEW_EXPORT_DOCUMENT_FAILED_TEXT, generalStatistics.DocumentExportFailure.ToString());
        _textWriter.AddBasicOverviewRow(LocalizationReportingDocumentKeysConstants.REPORT_OVERVIEW_IMPORT_DOCUMENT_FAILED_TEXT, generalStatistics.DocumentImportFailure.ToString());

        _textWriter.AddBasicOverviewRow(LocalizationReportingChatMessageKeysConstants.REPORT_OVERVIEW_EXPORT_CHATMESSAGE_SUCCESS_TEXT, generalStatistics.ChatMessageExportSuccess.ToString());
        _textWriter.AddBasicOverviewRow(LocalizationReportingChatMessageKeysConstants.REPORT_OVERVIEW_IMPORT_CHATMESSAGE_SUCCESS_TEXT, generalStatistics.ChatMessageImportSuccess.ToString());
        _textWriter.AddBasicOverviewRow(LocalizationReportingChatMessageKeysConstants.REPORT_OVERVIEW_EXPORT_CHATMESSAGE_FAILED_TEXT, generalStatistics.ChatMessageExportFailure.ToString());
        _textWriter.AddBasicOverviewRow(LocalizationReportingChatMessageKeysConstants.REPORT_OVERVIEW_IMPORT_CHATMESSAGE_FAILED_TEXT, generalStatistics.ChatMessageImportFailure.ToString());

        _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.REPORT_OVERVIEW_EXPORT_OTHER_SUCCESS_TEXT, generalStatistics.OtherExportSuccess.ToString());
        _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.REPORT_OVERVIEW_IMPORT_OTHER_SUCCESS_TEXT, generalStatistics.OtherImportSuccess.ToString());
        _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.REPORT_OVERVIEW_EXPORT_OTHER_FAILED_TEXT, generalStatistics.OtherExportFailure.ToString());
        _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.REPORT_OVERVIEW_IMPORT_OTHER_FAILED_TEXT, generalStatistics.OtherImportFailure.ToString());

        // Percentages go through separate success and failure row helpers instead of
        // AddBasicOverviewRow, so they are rendered differently from the plain counters. The
        // values come precomputed from TotalStatistics.
        _textWriter.AddStatisticRowSuccess(LocalizationKeysConstants.REPORT_OVERVIEW_EXPORT_SUCCESS_PERCENTAGE_SUCCESS_TEXT, generalStatistics.ExportSuccessPercentage);
        _textWriter.AddStatisticRowFailure(LocalizationKeysConstants.REPORT_OVERVIEW_EXPORT_SUCCESS_PERCENTAGE_FAILED_TEXT, generalStatistics.ExportFailurePercentage);

        _textWriter.AddStatisticRowSuccess(LocalizationKeysConstants.REPORT_OVERVIEW_IMPORT_SUCCESS_PERCENTAGE_SUCCESS_TEXT, generalStatistics.ImportSuccessPercentage);
        _textWriter.AddStatisticRowFailure(LocalizationKeysConstants.REPORT_OVERVIEW_IMPORT_SUCCESS_PERCENTAGE_FAILED_TEXT, generalStatistics.ImportFailurePercentage);

        // Byte totals are turned into readable text by StringUtil.GetFormattedBytes before
        // display.
        _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.REPORT_OVERVIEW_SIZE_EXPORT_TEXT, StringUtil.GetFormattedBytes(generalStatistics.SizeExported));
        _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.REPORT_OVERVIEW_SIZE_IMPORT_TEXT, StringUtil.GetFormattedBytes(generalStatistics.SizeImported));

        // Start and end times are strings already formatted by the caller and are written as
        // given.
        _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.REPORT_OVERVIEW_START_TIME_TEXT, processStartTime);
        _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.REPORT_OVERVIEW_END_TIME_TEXT, processEndTime);

        // The table must be closed before the content block that contains it.
        _textWriter.CloseTable();
        _textWriter.CloseContentBlock();
    }

    /// <summary>
    /// Writes three content blocks for one user: status and per-kind counters, export item results,
    /// and import item results. The results dictionaries are keyed by user id. A user with no key,
    /// or with an empty list, gets a "no results" text instead of a table.
    /// </summary>
    private void AddUserDetails(
        Configuration configuration, 
        Dictionary<string, List<ItemResultExport>> exportResults, 
        Dictionary<string, List<ItemResultImport>> importResults, 
        UserStatistics user)
    {
        // The bare brace block below only scopes userConfiguration. It has no runtime effect.
        _textWriter.OpenContentBlock(LocalizationKeysConstants.USERNAME, string.Empty);
        {
            // Picks the first user configuration whose ImportName equals the statistics' UserId
            // and whose ProcessUser flag is set. Equals is called on UserId, so UserId must not be
            // null. If nothing matches, the result is null and the configuration rows are skipped.
            var userConfiguration = configuration.UserConfigurations.FirstOrDefault(x => user.UserId.Equals(x.ImportName) && x.ProcessUser);

            _textWriter.AddBasicTitleRow(LocalizationKeysConstants.USER_STATUS);
            _textWriter.OpenTable();
            // Status is written as stored on the statistics object.
            _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.STATUS, user.Status);
            // Start and end times go through ParseUtcDateToLocal before display, while the
            // duration on the next lines uses plain ToString.
            _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.MIGRATION_START_TIME, user.ExportStartTime.ParseUtcDateToLocal());
            _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.MIGRATION_END_TIME, user.ExportEndTime.ParseUtcDateToLocal());
            _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.MIGRATION_DURATION, user.ExportDuration.ToString());

            // Without a matching, enabled user configuration the status table holds only the four
            // rows above.
            if (userConfiguration != null)
            {
                _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.OBJECT_TYPE, userConfiguration.ObjectType.ToString());
                _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.PROCESS_EMAILS, userConfiguration.ProcessMail.ToString());
                _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.PROCESS_APPOINTMENTS, userConfiguration.ProcessCalendar.ToString());
                _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.PROCESS_CONTACTS, userConfiguration.ProcessContacts.ToString());
                _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.PROCESS_DOCUMENTS, userConfiguration.ProcessDocuments.ToString());
                _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.ARCHIVE_PATH, userConfiguration.ArchivePath.ToString());
                _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.DOCUMENTS_PATH, userConfiguration.DocumentsPath.ToString());
                // The slave id row is added only when the configuration marks a multi-server
                // migration, and only inside the matched-configuration branch.
                if (configuration.MultiServerMigration)
                {
                    _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.MANAGER_SYNCTIMEIDENTIFIER, user.SlaveId);
                }
            }
            // Closed after both branches, so the status table is always closed whether or not
            // configuration rows were added.
            _textWriter.CloseTable();

            // Overall totals for the user are written as their own titled table before the
            // per-kind tables.
            _textWriter.AddBasicTitleRow(LocalizationKeysConstants.USER_OVERVIEW);
            _textWriter.OpenTable();
            // Same order as the per-kind rows: export success, import success, export failure,
            // import failure.
            _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.REPORT_OVERVIEW_EXPORT_SUCCESS_TEXT, user.TotalExportSuccess.ToString());
            _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.REPORT_OVERVIEW_IMPORT_SUCCESS_TEXT, user.TotalImportSuccess.ToString());
            _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.REPORT_OVERVIEW_EXPORT_FAILED_TEXT, user.TotalExportFailure.ToString());
            _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.REPORT_OVERVIEW_IMPORT_FAILED_TEXT, user.TotalImportFailure.ToString());
            _textWriter.CloseTable();

            // Each item kind gets its own title row and its own open/close table pair, unlike the
            // general overview, which uses one table.
            _textWriter.AddBasicTitleRow(LocalizationReportingMailKeysConstants.REPORT_OVERVIEW_EXPORT_EMAIL_STATUS_TEXT);
            _textWriter.OpenTable();
            _textWriter.AddBasicOverviewRow(LocalizationReportingMailKeysConstants.REPORT_OVERVIEW_EXPORT_EMAIL_SUCCESS_MESSAGES_TEXT, user.EmailExportSuccess.ToString());
            _textWriter.AddBasicOverviewRow(LocalizationReportingMailKeysConstants.REPORT_OVERVIEW_IMPORT_EMAIL_SUCCESS_MESSAGES_TEXT, user.EmailImportSuccess.ToString());
            _textWriter.AddBasicOverviewRow(LocalizationReportingMailKeysConstants.REPORT_OVERVIEW_EXPORT_EMAIL_FAILED_TEXT, user.EmailExportFailure.ToString());
            _textWriter.AddBasicOverviewRow(LocalizationReportingMailKeysConstants.REPORT_OVERVIEW_IMPORT_EMAIL_FAILED_TEXT, user.EmailImportFailure.ToString());
            _textWriter.CloseTable();

            _textWriter.AddBasicTitleRow(LocalizationReportingCalendarKeysConstants.REPORT_OVERVIEW_EXPORT_APPOINTMENT_STATUS_TEXT);
            _textWriter.OpenTable();
            _textWriter.AddBasicOverviewRow(LocalizationReportingCalendarKeysConstants.REPORT_OVERVIEW_EXPORT_APPOINTMENT_SUCCESS_TEXT, user.AppointmentExportSuccess.ToString());
            _textWriter.AddBasicOverviewRow(LocalizationReportingCalendarKeysConstants.REPORT_OVERVIEW_IMPORT_APPOINTMENT_SUCCESS_TEXT, user.AppointmentImportSuccess.ToString());
            _textWriter.AddBasicOverviewRow(LocalizationReportingCalendarKeysConstants.REPORT_OVERVIEW_EXPORT_APPOINTMENT_FAILED_TEXT, user.AppointmentExportFailure.ToString());
            _textWriter.AddBasicOverviewRow(LocalizationReportingCalendarKeysConstants.REPORT_OVERVIEW_IMPORT_APPOINTMENT_FAILED_TEXT, user.AppointmentImportFailure.ToString());
            _textWriter.CloseTable();

            _textWriter.AddBasicTitleRow(LocalizationReportingTaskKeysConstants.REPORT_USER_DETAILS_STATUS_TASK_TEXT);
            _textWriter.OpenTable();
            _textWriter.AddBasicOverviewRow(LocalizationReportingTaskKeysConstants.REPORT_OVERVIEW_EXPORT_TASK_SUCCESS_TEXT, user.TaskExportSuccess.ToString());
            _textWriter.AddBasicOverviewRow(LocalizationReportingTaskKeysConstants.REPORT_OVERVIEW_IMPORT_TASK_SUCCESS_TEXT, user.TaskImportSuccess.ToString());
            _textWriter.AddBasicOverviewRow(LocalizationReportingTaskKeysConstants.REPORT_OVERVIEW_EXPORT_TASK_FAILED_TEXT, user.TaskExportFailure.ToString());
            _textWriter.AddBasicOverviewRow(LocalizationReportingTaskKeysConstants.REPORT_OVERVIEW_IMPORT_TASK_FAILED_TEXT, user.TaskImportFailure.ToString());
            _textWriter.CloseTable();

            _textWriter.AddBasicTitleRow(LocalizationReportingNoteKeysConstants.REPORT_USER_DETAILS_STATUS_NOTE_TEXT);
            _textWriter.OpenTable();
            _textWriter.AddBasicOverviewRow(LocalizationReportingNoteKeysConstants.REPORT_OVERVIEW_EXPORT_NOTE_SUCCESS_TEXT, user.NoteExportSuccess.ToString());
            _textWriter.AddBasicOverviewRow(LocalizationReportingNoteKeysConstants.REPORT_OVERVIEW_IMPORT_NOTE_SUCCESS_TEXT, user.NoteImportSuccess.ToString());
            _textWriter.AddBasicOverviewRow(LocalizationReportingNoteKeysConstants.REPORT_OVERVIEW_EXPORT_NOTE_FAILED_TEXT, user.NoteExportFailure.ToString());
            _textWriter.AddBasicOverviewRow(LocalizationReportingNoteKeysConstants.REPORT_OVERVIEW_IMPORT_NOTE_FAILED_TEXT, user.NoteImportFailure.ToString());
            _textWriter.CloseTable();

            _textWriter.AddBasicTitleRow(LocalizationReportingContactKeysConstants.REPORT_USER_DETAILS_STATUS_CONTACT_TEXT);
            _textWriter.OpenTable();
            _textWriter.AddBasicOverviewRow(LocalizationReportingContactKeysConstants.REPORT_OVERVIEW_EXPORT_CONTACT_SUCCESS_TEXT, user.ContactExportSuccess.ToString());
            _textWriter.AddBasicOverviewRow(LocalizationReportingContactKeysConstants.REPORT_OVERVIEW_IMPORT_CONTACT_SUCCESS_TEXT, user.ContactImportSuccess.ToString());
            _textWriter.AddBasicOverviewRow(LocalizationReportingContactKeysConstants.REPORT_OVERVIEW_EXPORT_CONTACT_FAILED_TEXT, user.ContactExportFailure.ToString());
            _textWriter.AddBasicOverviewRow(LocalizationReportingContactKeysConstants.REPORT_OVERVIEW_IMPORT_CONTACT_FAILED_TEXT, user.ContactImportFailure.ToString());
            _textWriter.CloseTable();

            _textWriter.AddBasicTitleRow(LocalizationReportingDocumentKeysConstants.REPORT_USER_DETAILS_STATUS_DOCUMENT_TEXT);
            _textWriter.OpenTable();
            _textWriter.AddBasicOverviewRow(LocalizationReportingDocumentKeysConstants.REPORT_OVERVIEW_EXPORT_DOCUMENT_SUCCESS_TEXT, user.DocumentExportSuccess.ToString());
            _textWriter.AddBasicOverviewRow(LocalizationReportingDocumentKeysConstants.REPORT_OVERVIEW_IMPORT_DOCUMENT_SUCCESS_TEXT, user.DocumentImportSuccess.ToString());
            _textWriter.AddBasicOverviewRow(LocalizationReportingDocumentKeysConstants.REPORT_OVERVIEW_EXPORT_DOCUMENT_FAILED_TEXT, user.DocumentExportFailure.ToString());
            _textWriter.AddBasicOverviewRow(LocalizationReportingDocumentKeysConstants.REPORT_OVERVIEW_IMPORT_DOCUMENT_FAILED_TEXT, user.DocumentImportFailure.ToString());
            _textWriter.CloseTable();

            _textWriter.AddBasicTitleRow(LocalizationReportingGroupKeysConstants.REPORT_USER_DETAILS_STATUS_CONTACTGROUP_TEXT);
            _textWriter.OpenTable();
            _textWriter.AddBasicOverviewRow(LocalizationReportingGroupKeysConstants.REPORT_OVERVIEW_EXPORT_CONTACTGROUP_SUCCESS_TEXT, user.GroupExportSuccess.ToString());
            _textWriter.AddBasicOverviewRow(LocalizationReportingGroupKeysConstants.REPORT_OVERVIEW_IMPORT_CONTACTGROUP_SUCCESS_TEXT, user.GroupImportSuccess.ToString());
            _textWriter.AddBasicOverviewRow(LocalizationReportingGroupKeysConstants.REPORT_OVERVIEW_EXPORT_CONTACTGROUP_FAILED_TEXT, user.GroupExportFailure.ToString());
            _textWriter.AddBasicOverviewRow(LocalizationReportingGroupKeysConstants.REPORT_OVERVIEW_IMPORT_CONTACTGROUP_FAILED_TEXT, user.GroupImportFailure.ToString());
            _textWriter.CloseTable();

            _textWriter.AddBasicTitleRow(LocalizationReportingGroupMemberKeysConstants.REPORT_USER_DETAILS_STATUS_CONTACTGROUPMEMBER_TEXT);
            _textWriter.OpenTable();
            _textWriter.AddBasicOverviewRow(LocalizationReportingGroupMemberKeysConstants.REPORT_OVERVIEW_EXPORT_GROUPMEMBER_SUCCESS_TEXT, user.GroupMemberExportSuccess.ToString());
            _textWriter.AddBasicOverviewRow(LocalizationReportingGroupMemberKeysConstants.REPORT_OVERVIEW_IMPORT_GROUPMEMBER_SUCCESS_TEXT, user.GroupMemberImportSuccess.ToString());
            _textWriter.AddBasicOverviewRow(LocalizationReportingGroupMemberKeysConstants.REPORT_OVERVIEW_EXPORT_GROUPMEMBER_FAILED_TEXT, user.GroupMemberExportFailure.ToString());
            _textWriter.AddBasicOverviewRow(LocalizationReportingGroupMemberKeysConstants.REPORT_OVERVIEW_IMPORT_GROUPMEMBER_FAILED_TEXT, user.GroupMemberImportFailure.ToString());
            _textWriter.CloseTable();

            // The "other" table has a fifth row for folder export failures. No other kind has that
            // row.
            _textWriter.AddBasicTitleRow(LocalizationKeysConstants.REPORT_USER_DETAILS_STATUS_OTHER_TEXT);
            _textWriter.OpenTable();
            _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.REPORT_OVERVIEW_EXPORT_OTHER_SUCCESS_TEXT, user.OtherExportSuccess.ToString());
            _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.REPORT_OVERVIEW_IMPORT_OTHER_SUCCESS_TEXT, user.OtherImportSuccess.ToString());
            _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.REPORT_OVERVIEW_EXPORT_OTHER_FAILED_TEXT, user.OtherExportFailure.ToString());
            _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.REPORT_OVERVIEW_IMPORT_OTHER_FAILED_TEXT, user.OtherImportFailure.ToString());
            _textWriter.AddBasicOverviewRow(LocalizationKeysConstants.REPORT_OVERVIEW_EXPORT_FOLDER_FAILED_TEXT, user.FolderExportFailure.ToString());
            _textWriter.CloseTable();
        }
        // Closes the status block opened at the top before the export block begins.
        _textWriter.CloseContentBlock();

        // The export block is opened unconditionally, so it appears even when the user has no
        // export results.
        _textWriter.OpenContentBlock(LocalizationKeysConstants.USER_EXPORT_DETAILS, string.Empty);
        // A missing key and an empty list both produce the same "no results" text.
        if (!exportResults.ContainsKey(user.UserId))
        {
            _textWriter.AddText(LocalizationKeysConstants.USER_STATISTICS_EXPORT_NO_RESULTS);
        }
        else
        {
            // The key is known to exist at this point, so the indexer does not throw.
            var userExportResult = exportResults[user.UserId];
            if (userExportResult.Count > 0)
            {
                // The table is opened and its headers are written only when there is at least one
                // row, so an empty list never produces an empty table.
                _textWriter.OpenPageWidthTable(true);
                _textWriter.AddItemResultHeaders();
                foreach (var row in userExportResult)
                {
                    // The third argument is true when the result code is 201 or lower. A code of
                    // 200 passes true, 404 passes false. Rows are written in list order.
                    HtmlExtensions.AddItemResultOverviewRow(_textWriter, row, row.Code <= 201);
                }
                _textWriter.CloseTable();
            }
            else
            {
                _textWriter.AddText(LocalizationKeysConstants.USER_STATISTICS_EXPORT_NO_RESULTS);
            }
        }
        _textWriter.CloseContentBlock();

        // The import block mirrors the export block step by step, using the import results
        // dictionary and the import "no results" text.
        _textWriter.OpenContentBlock(LocalizationKeysConstants.USER_IMPORT_DETAILS, string.Empty);
        {
            // A user absent from importResults still gets the block, with only the "no results"
            // text inside.
            if (!importResults.ContainsKey(user.UserId))
            {
                _textWriter.AddText(LocalizationKeysConstants.USER_STATISTICS_IMPORT_NO_RESULTS);
            }
            else
            {
                var userImportResult = importResults[user.UserId];
                if (userImportResult.Count > 0)
                {
                    _textWriter.OpenPageWidthTable(true);
                    _textWriter.AddItemResultHeaders();
                    foreach (var row in userImportResult)
                    {
                        // Uses the same Code <= 201 rule as the export rows, so the same code
                        // gives the same flag in both tables.
                        HtmlExtensions.AddItemResultOverviewRow(_textWriter, row, row.Code <= 201);
                    }
                    _textWriter.CloseTable();
                }
                else
                {
                    _textWriter.AddText(LocalizationKeysConstants.USER_STATISTICS_IMPORT_NO_RESULTS);
                }
            }
            // This close sits inside the brace block but still pairs with the OpenContentBlock
            // just before the braces.
            _textWriter.CloseContentBlock();
        }
    }

    /// <summary>
    /// Writes one full-width table with a header row and one row per UserStatistics, in enumeration
    /// order. An empty sequence leaves only the headers between OpenPageWidthTable and CloseTable.
    /// </summary>
    private void AddGeneralUserStatistics(IEnumerable<UserStatistics> user)
    {
        // The section title and its description keys are passed together, and the intro text
        // follows before the table.
        _textWriter.OpenContentBlock(LocalizationKeysConstants.REPORT_USER_STATISTICS, LocalizationKeysConstants.REPORT_USER_STATISTICS_DESCRIPTION);
        _textWriter.AddText(LocalizationKeysConstants.REPORT_USER_STATISTICS_TEXT);

        // User open table section
        _textWriter.OpenPageWidthTable(false);
        // Headers are written once, before the loop, so the column order is fixed by
        // AddGeneralUserStatisticsHeaders and must match AddGeneralUserStatisticsRow.
        _textWriter.AddGeneralUserStatisticsHeaders();

        // The sequence is enumerated once here and nowhere else in this method.
        foreach (var row in user)
        {
            _textWriter.AddGeneralUserStatisticsRow(row);
        }
        // Table and block are closed in reverse order of opening.
        _textWriter.CloseTable();
        _textWriter.CloseContentBlock();
    }

    /// <summary>
    /// Adds the pre-flight information to the report
    /// </summary>
    /// <param name="configuration">The configuration object</param>
    /// <param name="sectionName">The section name</param>
    /// <param name="isAdvanced">If we need to include advanced settings</param>
    private void AddPreFlight(Configuration configuration, string sectionName, bool isAdvanced)
    {
        // Delegates to the full overload with no custom title and no object-type list. The section
        // name is therefore used as the title, wrapped first when isAdvanced is true.
        AddPreFlight(configuration, sectionName, null, null, isAdvanced);
    }

    /// <summary>
    /// Adds the pre-flight information to the report
    /// </summary>
    /// <param name="configuration">The configuration object</param>
    /// <param name="sectionName">The section name</param>
    /// <param name="customTitle">Overriden section title</param>
    /// <param name="objectTypes">List of object types that need to be displayed.</param>
    /// <param name="isAdvanced">If we need to include advanced settings</param>
    private void AddPreFlight(Configuration configuration, string sectionName, string customTitle, List<Type> objectTypes, bool isAdvanced)
    {
        // Layout items are fetched with the unwrapped section name, before wrapping below, and
        // materialized with ToList. The title therefore cannot change which items are selected.
        var reportingLayout = ReportingLayoutHelper.GetItems(configuration, sectionName, objectTypes).ToList();

        // Wrapping only changes the local sectionName. It affects the title only when customTitle
        // is null.
        if (isAdvanced)
        {
            sectionName = ReportingLayoutConstants.WrapSectionNameForReportFormat(sectionName);
        }

        // A custom title wins over the section name. For the export, import and skip sections the
        // caller passes a formatted title, so the wrapped name is never shown for them.
        _textWriter.AddBasicTitleRow(customTitle ?? sectionName);

        _textWriter.OpenTable();

        // One two-column row per layout item, display name then value. An empty layout gives a
        // title and an empty table.
        foreach (var row in reportingLayout)
        {
            _textWriter.AddBasicOverviewRow(row.DisplayName, row.Value);
        }

        _textWriter.CloseTable();
    }

    /// <summary>
    /// Adds the pre-flight information for this report
    /// </summary>
    /// <param name="configuration">The configuration object</param>
    private void AddHtmlReportPreFlight(Configuration configuration)
    {
        // Writes one content block holding a titled table per configuration section, in a fixed
        // order: migration options, meta, common, platform export and import, per-kind advanced
        // sections, then skip export and skip import.
        _textWriter.OpenContentBlock(LocalizationKeysConstants.PREFLIGHT, LocalizationKeysConstants.PREFLIGHT_TEXT);
        _textWriter.AddText(LocalizationKeysConstants.PREFLIGHT_INFORMATION_TEXT);

        // Export-platform attributes form the start of the list, and import-platform attributes
        // are appended with AddRange. The resulting list filters the user migration options
        // section to both platforms.
        var attributes = ReportingLayoutHelper.GetAttributesForExportPlatform(configuration.MigrationPlatform);
        attributes.AddRange(ReportingLayoutHelper.GetAttributesForImportPlatform(configuration.MigrationPlatformImport));

        // Only this section receives the combined export and import attribute list. The later
        // platform sections each get the attributes of one platform.
        AddPreFlight(configuration, ReportingLayoutConstants.USER_MIGRATION_OPTIONS, null, attributes, false);
        // Plain sections pass isAdvanced false, so their title is the section name unchanged.
        AddPreFlight(configuration, ReportingLayoutConstants.META_CONFIGURATION, false);
        AddPreFlight(configuration, ReportingLayoutConstants.COMMON_CONFIGURATION, false);
        {
            // Each brace block declares its own title, so the same variable name can be reused in
            // the blocks below.
            var title = ReportingLayoutConstants.ADVANCED_CONFIGURATION_EXPORT;
            // The constant concatenated with ADVANCED_CONFIGURATION forms the format string. The
            // display description of the configured export platform enum value is format argument
            // 0. Items are filtered by that platform's attributes.
            AddPreFlight(configuration, title, string.Format(title + ReportingLayoutConstants.ADVANCED_CONFIGURATION, EnumNameConverter.GetDescription(typeof(MigrationPlatformExport), configuration.MigrationPlatform)), ReportingLayoutHelper.GetAttributesForExportPlatform(configuration.MigrationPlatform), false);
        }
        {
            // Same pattern as the export block, but using the import platform enum and its
            // attributes.
            var title = ReportingLayoutConstants.ADVANCED_CONFIGURATION_IMPORT;
            AddPreFlight(configuration, title, string.Format(title + ReportingLayoutConstants.ADVANCED_CONFIGURATION, EnumNameConverter.GetDescription(typeof(MigrationPlatformImport), configuration.MigrationPlatformImport)), ReportingLayoutHelper.GetAttributesForImportPlatform(configuration.MigrationPlatformImport), false);
        }
        // The per-kind advanced sections pass isAdvanced true and no custom title, so each is
        // titled with its wrapped section name.
        AddPreFlight(configuration, ReportingLayoutConstants.ADVANCED_CONFIGURATION_CALENDAR, true);
        AddPreFlight(configuration, ReportingLayoutConstants.ADVANCED_CONFIGURATION_CONTACT, true);
        AddPreFlight(configuration, ReportingLayoutConstants.ADVANCED_CONFIGURATION_CONTACT_GROUP, true);
        AddPreFlight(configuration, ReportingLayoutConstants.ADVANCED_CONFIGURATION_MAIL, true);
        AddPreFlight(configuration, ReportingLayoutConstants.ADVANCED_CONFIGURATION_NOTE, true);
        AddPreFlight(configuration, ReportingLayoutConstants.ADVANCED_CONFIGURATION_TASK, true);
        AddPreFlight(configuration, ReportingLayoutConstants.ADVANCED_CONFIGURATION_DOCUMENT, true);
        AddPreFlight(configuration, ReportingLayoutConstants.ADVANCED_CONFIGURATION_MOVE_MIGRATION, true);
        AddPreFlight(configuration, ReportingLayoutConstants.ADVANCED_CONFIGURATION_NEW_MIGRATION, true);
        AddPreFlight(configuration, ReportingLayoutConstants.ADVANCED_CONFIGURATION_CHAT_MESSAGE, true);
        AddPreFlight(configuration, ReportingLayoutConstants.ADVANCED_CONFIGURATION_CONTACT_GROUP_MEMBER, true);
        AddPreFlight(configuration, ReportingLayoutConstants.ADVANCED_CONFIGURATION_FOLDER, true);
        // Filter settings are listed last among the advanced sections, before the two skip
        // sections.
        AddPreFlight(configuration, ReportingLayoutConstants.ADVANCED_CONFIGURATION_FILTER, true);
        {
            // Skip sections reuse the platform title pattern and attribute filter of the advanced
            // export and import sections, with their own section constants.
            var title = ReportingLayoutConstants.ADVANCED_CONFIGURATION_SKIP_EXPORT;
            AddPreFlight(configuration, title, string.Format(title + ReportingLayoutConstants.ADVANCED_CONFIGURATION, EnumNameConverter.GetDescription(typeof(MigrationPlatformExport), configuration.MigrationPlatform)), ReportingLayoutHelper.GetAttributesForExportPlatform(configuration.MigrationPlatform), false);
        }
        {
            var title = ReportingLayoutConstants.ADVANCED_CONFIGURATION_SKIP_IMPORT;
            AddPreFlight(configuration, title, string.Format(title + ReportingLayoutConstants.ADVANCED_CONFIGURATION, EnumNameConverter.GetDescription(typeof(MigrationPlatformImport), configuration.MigrationPlatformImport)), ReportingLayoutHelper.GetAttributesForImportPlatform(configuration.MigrationPlatformImport), false);
        }
        // Closes the pre-flight block after all section tables have been closed by AddPreFlight.
        _textWriter.CloseContentBlock();
    }

    #region Dispose

    /// <summary>
    /// Disposing flushes any buffered text and releases the file. Without this call, output still
    /// in the StreamWriter buffer may never reach the file.
    /// </summary>
    public void Dispose()
    {
        _textWriter.Dispose();
    }

    #endregion
}
