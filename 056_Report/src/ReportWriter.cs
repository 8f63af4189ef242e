/*
 * Writes migration results as an HTML report into one file through a StreamWriter that the
 * instance owns from construction until Dispose. Each public Write method emits a whole document
 * in a fixed order: the HTML header, a report header, content blocks, then the footer. Every step
 * is a writer extension call on the shared _file. The full report adds a table of contents, a
 * configuration overview built from attribute lookups, a summary of project totals and one row per
 * user. The user report holds one user's counters and per-item export and import details. Calling
 * both Write methods, or one of them twice, on one instance writes a second document after the
 * first footer.
 */
#region using

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Report;
using mireza.Migration.Report.Properties;
using mireza.Common;
using NLog;

#endregion

/// <summary>
/// Every private Create method writes into _file at its current position, so the order of calls
/// decides the layout of the output.
/// </summary>
sealed class ReportWriter : IDisposable
{
    #region Fields

    /// <summary>
    /// Opened in the constructor and released only by Dispose; nothing else reassigns it, and all
    /// output goes through it.
    /// </summary>
    private readonly StreamWriter _file;

    #endregion

    #region Construction

    public ReportWriter(string fileName)
    {
        // StreamWriter(string) creates the file or overwrites an existing one, and throws if the
        // path cannot be opened, so a failed construction leaves no writer behind.
        _file = new StreamWriter(fileName);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Builds a single user's report from user and the two detail dictionaries keyed by user id;
    /// config supplies the custom image, the title and the user's mapping.
    /// </summary>
    public void WriteUserReport(Configuration config, string statisticDurationInSeconds, 
        TotalStatistics total, UserStatistics user,
        Dictionary<string, List<ItemResultExport>> exportDetails, Dictionary<string, List<ItemResultImport>> importDetails,
        // ReSharper disable once InconsistentNaming
        string ctr,
        string n, string timeStamp, string domainAdminUser
        )
    {
        _file.AddHtmlHeader();
        // The argument order differs from AddFullReportHeader: here the image path comes before
        // the title.
        _file.AddUserReportHeader(config.CustomImagePath, config.CustomReportTitle, statisticDurationInSeconds, user.UserId, domainAdminUser);
        // All of the user's content is written between the header and the footer, so this call
        // must stay between those two.
        CreateUserOverview(config, exportDetails, importDetails, user);
        _file.AddHtmlFooter();
    }

    /// <summary>
    /// Builds the overview report across all users; pathDetailed goes to both the header and the
    /// table of contents, and reportType only to the table of contents.
    /// </summary>
    public void WriteFullReport(Configuration config, string statisticDurationInSeconds, TotalStatistics total, List<UserStatistics> allUsers,
        Dictionary<string, List<ItemResultExport>> exportDetails, Dictionary<string, List<ItemResultImport>> importDetails,
        // ReSharper disable once InconsistentNaming
        string ctr, string n, string timeStamp, string domainAdminUser, string pathDetailed, ReportType reportType)
    {

        // True only for MigrationType.DomainToDomainWorkspace; every other migration type passes
        // false to the header.
        var isCloudMigration = config.MigrationType == MigrationType.DomainToDomainWorkspace;

        _file.AddHtmlHeader();
        _file.AddFullReportHeader(config.CustomReportTitle, config.CustomImagePath, statisticDurationInSeconds, pathDetailed, isCloudMigration);
        // The table of contents is written from allUsers and pathDetailed before any section, so
        // in the file it precedes the blocks it lists.
        _file.AddTocPage(allUsers, pathDetailed, reportType);

        // Section order in the file is configuration, then project summary, then the per-user
        // table.
        this.CreateConfigurationOverview(config);

        // ctr and n end up as the last two summary rows, under the working-directory and
        // domain-admin-user labels.
        CreateSummaryOverview(total, ctr, n, timeStamp, allUsers);
        CreateTotalUserOverview(allUsers);

        _file.AddHtmlFooter();
    }

    /// <summary>
    /// Writes one content block with a single table of project totals. It holds status, user count
    /// and duration, then export and import success and failure counts per item kind, four
    /// percentage rows, two byte sizes and two free-text rows.
    /// </summary>
    private void CreateSummaryOverview(TotalStatistics total, string ctr, string n, string timeStamp,
        List<UserStatistics> listOfStats)
    {
        _file.OpenContentBlock(ReportResource.Project_Summary, ReportResource.Summary);
        _file.AddText(ReportResource.Project_Summary_Text);

        _file.AddBasicTitleRow(ReportResource.Overview);
        _file.OpenTable();
        // Controller.Stop is read at the moment of writing: true gives the stopped label, false
        // the finished label.
        _file.AddBasicOverviewRow(ReportResource.Project_Status, Controller.Stop ? ReportResource.Stopped : ReportResource.Finished);
        // Counts list entries, not distinct user ids, so a duplicated entry is counted twice and
        // an empty list shows 0.
        _file.AddBasicOverviewRow(ReportResource.Migrated_Users, listOfStats.Count.ToString());

        // timeStamp is written exactly as passed in, with no parsing or formatting.
        _file.AddBasicOverviewRow(ReportResource.Project_Duration, timeStamp);
        // Each item kind follows the same four-row pattern: export success, import success, export
        // failure, import failure. A new kind needs all four rows and matching resource strings.
        _file.AddBasicOverviewRow(ReportResource.Report_Email_Export_Success, total.EmailExportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Email_Import_Success, total.EmailImportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Email_Export_Failure, total.EmailExportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Email_Import_Failure, total.EmailImportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Appointment_Export_Success, total.AppointmentExportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Appointment_Import_Success, total.AppointmentImportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Appointment_Export_Failure, total.AppointmentExportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Appointment_Import_Failure, total.AppointmentImportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Task_Export_Success, total.TaskExportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Task_Import_Success, total.TaskImportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Task_Export_Failure, total.TaskExportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Task_Import_Failure, total.TaskImportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Note_Export_Success, total.NoteExportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Note_Import_Success, total.NoteImportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Note_Export_Failure, total.NoteExportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Note_Import_Failure, total.NoteImportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Contact_Export_Success, total.ContactExportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Contact_Import_Success, total.ContactImportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Contact_Export_Failure, total.ContactExportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Contact_Import_Failure, total.ContactImportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Group_Export_Success, total.GroupExportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Group_Import_Success, total.GroupImportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Group_Export_Failure, total.GroupExportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Group_Import_Failure, total.GroupImportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_GroupMember_Export_Success, total.GroupMemberExportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_GroupMember_Import_Success, total.GroupMemberImportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_GroupMember_Export_Failure, total.GroupMemberExportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_GroupMember_Import_Failure, total.GroupMemberImportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Document_Export_Success, total.DocumentExportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Document_Import_Success, total.DocumentImportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Document_Export_Failure, total.DocumentExportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Document_Import_Failure, total.DocumentImportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_ChatMessage_Export_Success, total.ChatMessageExportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_ChatMessage_Import_Success, total.ChatMessageImportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_ChatMessage_Export_Failure, total.ChatMessageExportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_ChatMessage_Import_Failure, total.ChatMessageImportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Other_Export_Success, total.OtherExportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Other_Import_Success, total.OtherImportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Other_Export_Failure, total.OtherExportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Other_Import_Failure, total.OtherImportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_SiteMetadata_Export_Success, total.SiteMetadataExportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_SiteMetadata_Import_Success, total.SiteMetadataImportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_SiteMetadata_Export_Failure, total.SiteMetadataExportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_SiteMetadata_Import_Failure, total.SiteMetadataImportFailure.ToString());
        // Percentages go through the dedicated success and failure statistic row writers rather
        // than plain rows, receiving the values as total computes them.
        _file.AddStatisticRowSuccess(ReportResource.Report_Export_Success, total.ExportSuccessPercentage);
        _file.AddStatisticRowFailure(ReportResource.Report_Export_Failure, total.ExportFailurePercentage);
        _file.AddStatisticRowSuccess(ReportResource.Report_Import_Success, total.ImportSuccessPercentage);
        _file.AddStatisticRowFailure(ReportResource.Report_Import_Failure, total.ImportFailurePercentage);
        // Byte totals are formatted by StringUtil.GetFormattedBytes instead of a plain ToString.
        _file.AddBasicOverviewRow(ReportResource.Report_Migrated_Data_Export, StringUtil.GetFormattedBytes(total.SizeExported));
        _file.AddBasicOverviewRow(ReportResource.Report_Migrated_Data_Import, StringUtil.GetFormattedBytes(total.SizeImported));
        _file.AddBasicOverviewRow(ReportResource.Project_WorkingDir, ctr);
        _file.AddBasicOverviewRow(ReportResource.Project_Domain_Admin_User, n);

        // The table is closed before the block, in reverse of the order they were opened.
        _file.CloseTable();
        _file.CloseContentBlock();
    }

    
    /// <summary>
    /// Writes the user's summary block (process overview, totals, then one table per item kind),
    /// followed by two separate blocks with per-item export and import results. UserId must be
    /// non-null, since it is the receiver of Equals and the key for both dictionaries.
    /// </summary>
    private void CreateUserOverview(Configuration config, Dictionary<string, List<ItemResultExport>> exportDetails, Dictionary<string, List<ItemResultImport>> importDetails, UserStatistics userStatistic)
    {
        var currentUserStats = userStatistic;

        _file.OpenContentBlock(ReportResource.Project_Summary, string.Empty);

        #region overview

        // Picks the first user configuration whose ImportName equals the user id (case-sensitive
        // string Equals) and that has ProcessUser set. With duplicates the first one wins; with no
        // match map is null and the mapping rows are skipped.
        var map = config.UserConfigurations.FirstOrDefault(x => currentUserStats.UserId.Equals(x.ImportName) && x.ProcessUser);
        _file.AddBasicTitleRow(ReportResource.Process_Overview);
        _file.OpenTable();
        _file.AddBasicOverviewRow(ReportResource.Project_Status, currentUserStats.Status);
        // Start and end are stored as strings and shown after conversion to local time by
        // DateTimeUtility.
        _file.AddBasicOverviewRow(ReportResource.Export_Start_Time, DateTimeUtility.ParseUtcDateToLocal(currentUserStats.ExportStartTime));
        _file.AddBasicOverviewRow(ReportResource.Export_End_Time, DateTimeUtility.ParseUtcDateToLocal(currentUserStats.ExportEndTime));

        // The stored duration is preferred; it is recomputed only when it is null or empty and
        // both times are present.
        var duration = currentUserStats.ExportDuration;
        if (string.IsNullOrEmpty(currentUserStats.ExportDuration) && !string.IsNullOrEmpty(currentUserStats.ExportStartTime) && !string.IsNullOrEmpty(currentUserStats.ExportEndTime))
        {
            // TryParse uses the current culture and never throws; an unreadable string leaves its
            // flag false and the stored duration is kept. Example: a start of 10:00:00 and an end
            // of 10:42:30 on the same day give a span of 42 minutes 30 seconds, which is handed to
            // ToStringWithoutFractionalDigits.
            var parseStart = DateTime.TryParse(currentUserStats.ExportStartTime, out var s);
            var parseEnd = DateTime.TryParse(currentUserStats.ExportEndTime, out var e);
            if (parseStart && parseEnd)
            {
                // End minus start; an end earlier than the start yields a negative TimeSpan, which
                // is formatted as is.
                duration = DateTimeUtility.ToStringWithoutFractionalDigits(e - s);
            }
        }
        // May still be null or empty when the fallback could not apply.
        _file.AddBasicOverviewRow(ReportResource.Project_Duration, duration);

        // Mapping rows appear only when a matching configuration was found, but the table is
        // closed either way.
        if (map != null)
        {
            _file.AddBasicOverviewRow(ReportResource.Import_Type, map.ObjectType.ToString());
            _file.AddBasicOverviewRow(ReportResource.Report_Export_Mail, map.ProcessMail.ToString());
            _file.AddBasicOverviewRow(ReportResource.Report_Export_Calender, map.ProcessCalendar.ToString());
            _file.AddBasicOverviewRow(ReportResource.Report_Export_Contacts, map.ProcessContacts.ToString());
            _file.AddBasicOverviewRow(ReportResource.Report_Export_Documents, map.ProcessDocuments.ToString());
            _file.AddBasicOverviewRow(ReportResource.Report_Export_MailArchivePath, map.ArchivePath);
            _file.AddBasicOverviewRow(ReportResource.Report_Export_OneDrivePath, map.DocumentsPath);
            // The slave server row is added only for multi-server migrations, and only when a
            // mapping exists.
            if (config.MultiServerMigration)
            {
                _file.AddBasicOverviewRow(ReportResource.Report_Export_SlaveServer, currentUserStats.SlaveId);
            }
        }

        _file.CloseTable();

        #endregion

        #region total

        // From here on, each item kind gets its own titled table with the same four rows: export
        // success, import success, export failure, import failure.
        _file.AddBasicTitleRow(ReportResource.Report_Export_Total);
        _file.OpenTable();
        _file.AddBasicOverviewRow(ReportResource.Report_User_Total_Export_Success, currentUserStats.TotalExportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_User_Total_Import_Success, currentUserStats.TotalImportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_User_Total_Export_Failure, currentUserStats.TotalExportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_User_Total_Import_Failure, currentUserStats.TotalImportFailure.ToString());
        _file.CloseTable();

        #endregion

        #region email

        _file.AddBasicTitleRow(ReportResource.Report_Export_Email);
        _file.OpenTable();
        _file.AddBasicOverviewRow(ReportResource.Report_User_Email_Export_Success, currentUserStats.EmailExportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_User_Email_Import_Success, currentUserStats.EmailImportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_User_Email_Export_Failure, currentUserStats.EmailExportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_User_Email_Import_Failure, currentUserStats.EmailImportFailure.ToString());
        _file.CloseTable();

        #endregion

        #region appointment

        _file.AddBasicTitleRow(ReportResource.Report_Section_Calender);
        _file.OpenTable();
        _file.AddBasicOverviewRow(ReportResource.Report_User_Appointment_Export_Success, currentUserStats.AppointmentExportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_User_Appointment_Import_Success, currentUserStats.AppointmentImportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_User_Appointment_Export_Failure, currentUserStats.AppointmentExportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_User_Appointment_Import_Failure, currentUserStats.AppointmentImportFailure.ToString());
        _file.CloseTable();

        #endregion

        #region task

        _file.AddBasicTitleRow(ReportResource.Report_Export_Tasks);
        _file.OpenTable();
        _file.AddBasicOverviewRow(ReportResource.Report_User_Task_Export_Success, currentUserStats.TaskExportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_User_Task_Import_Success, currentUserStats.TaskImportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_User_Task_Export_Failure, currentUserStats.TaskExportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_User_Task_Import_Failure, currentUserStats.TaskImportFailure.ToString());
        _file.CloseTable();

        #endregion

        #region notes

        _file.AddBasicTitleRow(ReportResource.Report_Export_Notes);
        _file.OpenTable();
        _file.AddBasicOverviewRow(ReportResource.Report_User_Note_Export_Success, currentUserStats.NoteExportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_User_Note_Import_Success, currentUserStats.NoteImportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_User_Note_Export_Failure, currentUserStats.NoteExportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_User_Note_Import_Failure, currentUserStats.NoteImportFailure.ToString());
        _file.CloseTable();

        #endregion

        #region contacts

        _file.AddBasicTitleRow(ReportResource.Report_Section_Contacts);
        _file.OpenTable();
        _file.AddBasicOverviewRow(ReportResource.Report_User_Contact_Export_Success, currentUserStats.ContactExportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_User_Contact_Import_Success, currentUserStats.ContactImportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_User_Contact_Export_Failure, currentUserStats.ContactExportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_User_Contact_Import_Failure, currentUserStats.ContactImportFailure.ToString());
        _file.CloseTable();

        #endregion

        #region documents

        _file.AddBasicTitleRow(ReportResource.Report_Section_Documents);
        _file.OpenTable();
        _file.AddBasicOverviewRow(ReportResource.Report_User_Document_Export_Success, currentUserStats.DocumentExportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_User_Document_Import_Success, currentUserStats.DocumentImportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_User_Document_Export_Failure, currentUserStats.DocumentExportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_User_Document_Import_Failure, currentUserStats.DocumentImportFailure.ToString());
        _file.CloseTable();

        #endregion

        #region groups

        _file.AddBasicTitleRow(ReportResource.Report_Export_Groups);
        _file.OpenTable();
        _file.AddBasicOverviewRow(ReportResource.Report_User_Group_Export_Success, currentUserStats.GroupExportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_User_Group_Import_Success, currentUserStats.GroupImportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_User_Group_Export_Failure, currentUserStats.GroupExportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_User_Group_Import_Failure, currentUserStats.GroupImportFailure.ToString());
        _file.CloseTable();


        #endregion

        #region groupmember

        _file.AddBasicTitleRow(ReportResource.Report_Export_GroupMember);
        _file.OpenTable();
        _file.AddBasicOverviewRow(ReportResource.Report_User_GroupMember_Export_Success, currentUserStats.GroupMemberExportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_User_GroupMember_Import_Success, currentUserStats.GroupMemberImportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_User_GroupMember_Export_Failure, currentUserStats.GroupMemberExportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_User_GroupMember_Import_Failure, currentUserStats.GroupMemberImportFailure.ToString());
        _file.CloseTable();

        #endregion

        #region other

        // This table also carries the site metadata counters and a folder export failure count, so
        // it has nine rows instead of four.
        _file.AddBasicTitleRow(ReportResource.Report_Export_Other);
        _file.OpenTable();
        _file.AddBasicOverviewRow(ReportResource.Report_User_Other_Export_Success, currentUserStats.OtherExportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_User_Other_Import_Success, currentUserStats.OtherImportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_User_Other_Export_Failure, currentUserStats.OtherExportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_User_Other_Import_Failure, currentUserStats.OtherImportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_SiteMetadata_Export_Success, currentUserStats.SiteMetadataExportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_SiteMetadata_Import_Success, currentUserStats.SiteMetadataImportSuccess.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_SiteMetadata_Export_Failure, currentUserStats.SiteMetadataExportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_SiteMetadata_Import_Failure, currentUserStats.SiteMetadataImportFailure.ToString());
        _file.AddBasicOverviewRow(ReportResource.Report_Export_Folder_Failure, currentUserStats.FolderExportFailure.ToString());
        _file.CloseTable();

        #endregion

        // Closes the summary block before the detail blocks, each of which opens its own.
        _file.CloseContentBlock();

        #region exportInformation

        _file.OpenContentBlock(ReportResource.Export_Details, string.Empty);

        // There are three outcomes. A missing key gives the no-information text, a key with an
        // empty list gives the no-data text, and a non-empty list gives a full-width table with
        // one row per entry in list order.
        if (!exportDetails.ContainsKey(currentUserStats.UserId))
        {
            _file.AddText(ReportResource.No_Export_Information);
        }
        else
        {
            var exportEntries = exportDetails[currentUserStats.UserId];
            if (exportEntries.Count > 0)
            {
                _file.OpenPageWidthTable(true);
                _file.AddItemResultHeaders();
                foreach (var data in exportEntries)
                {
                    // The success flag is true when Code is at most 201: for example, 200 and 201
                    // pass true, while 202 and 500 pass false.
                    _file.AddItemResultOverviewRow(data, data.Code <= 201);
                }
                _file.CloseTable();
            }
            else
            {
                _file.AddText(ReportResource.No_Export_Data);
            }
        }
        _file.CloseContentBlock();

        #endregion

        #region importInformation

        // Uses the same three-way handling as the export details, applied to importDetails.
        _file.OpenContentBlock(ReportResource.Import_Details, string.Empty);
        {
            if (!importDetails.ContainsKey(currentUserStats.UserId))
            {
                _file.AddText(ReportResource.No_Import_Information);
            }
            else
            {
                var importEntries = importDetails[currentUserStats.UserId];
                if (importEntries.Count > 0)
                {
                    _file.OpenPageWidthTable(true);
                    _file.AddItemResultHeaders();
                    foreach (var data in importEntries)
                    {
                        // Uses the same Code <= 201 threshold as the export rows.
                        _file.AddItemResultOverviewRow(data, data.Code <= 201);
                    }
                    _file.CloseTable();
                }
                else
                {
                    _file.AddText(ReportResource.No_Import_Data);
                }
            }
            // The extra braces around this part only form a scope; the block is closed inside
            // them.
            _file.CloseContentBlock();
        }

        #endregion
    }

    /// <summary>
    /// Writes a header row, then one row per user in enumeration order; an empty sequence yields
    /// the header and an empty table.
    /// </summary>
    private void CreateTotalUserOverview(IEnumerable<UserStatistics> listOfUserStatistics)
    {
        _file.OpenContentBlock(ReportResource.User_Overview, ReportResource.User_Overview_Summary);
        _file.AddText(ReportResource.User_Overview_Text);
        // Passes false here, where the detail tables pass true; what the flag changes is decided
        // inside OpenPageWidthTable.
        _file.OpenPageWidthTable(false);
        _file.AddGeneralUserStatisticsHeaders();

        foreach (var item in listOfUserStatistics)
        {
            _file.AddGeneralUserStatisticsRow(item);
        }
        _file.CloseTable();
        _file.CloseContentBlock();
    }

    /// <summary>
    /// Writes the configuration block as a sequence of titled tables. The order is a common
    /// section, the users section, export and import platform sections, one section per migration
    /// kind, then the advanced export and import sections.
    /// </summary>
    private void CreateConfigurationOverview(Configuration config)
    {
        _file.OpenContentBlock(ReportResource.Configuration_Overview, ReportResource.Configuration);
        _file.AddText(ReportResource.Configuration_Overview_Text);

        // combine both in a header
        var attributes = ReportingLayoutHelper.GetAttributesForExportPlatform(config.MigrationPlatform);
        // The common section gets the export platform's and the import platform's attribute types
        // combined into one list.
        attributes.AddRange(ReportingLayoutHelper.GetAttributesForImportPlatform(config.MigrationPlatformImport));
        // The display name is null, so the resource section name becomes the title.
        CreateConfigurationSection(config, ReportResource.CommonHeader, null, attributes, false);

        // The short overload passes no attribute list and no display name.
        CreateConfigurationSection(config, ReportResource.MigrationUsers, false);

        // The title is ExportHeaderSection followed by PlatformHeaderFormat, with the export
        // platform's enum description filling the format placeholder. Items are still looked up
        // under the plain section name.
        CreateConfigurationSection(config, ReportResource.ExportHeaderSection, string.Format(ReportResource.ExportHeaderSection + ReportResource.PlatformHeaderFormat, EnumNameConverter.GetDescription(typeof(MigrationPlatformExport), config.MigrationPlatform)), ReportingLayoutHelper.GetAttributesForExportPlatform(config.MigrationPlatform), false);
        CreateConfigurationSection(config, ReportResource.ImportHeaderSection, string.Format(ReportResource.ImportHeaderSection + ReportResource.PlatformHeaderFormat, EnumNameConverter.GetDescription(typeof(MigrationPlatformImport), config.MigrationPlatformImport)), ReportingLayoutHelper.GetAttributesForImportPlatform(config.MigrationPlatformImport), false);
        
        // These pass wrapSectionName as true, so their titles go through
        // WrapSectionNameForReportFormat; all of them use a null attribute list.
        CreateConfigurationSection(config, ReportResource.UserMigration, true);
        CreateConfigurationSection(config, ReportResource.MailMigration, true);
        CreateConfigurationSection(config, ReportResource.CalenderMigration, true);
        CreateConfigurationSection(config, ReportResource.TasksMigration, true);
        CreateConfigurationSection(config, ReportResource.NotesMigration, true);
        CreateConfigurationSection(config, ReportResource.ContactsMigration, true);
        CreateConfigurationSection(config, ReportResource.DocumentsMigration, true);
        CreateConfigurationSection(config, ReportResource.GroupMigration, true);
        CreateConfigurationSection(config, ReportResource.GroupMemberMigration, true);
        CreateConfigurationSection(config, ReportResource.ChatMigration, true);
        CreateConfigurationSection(config, ReportResource.ChatMessagesMigration, true);
        CreateConfigurationSection(config, ReportResource.SiteMigration, true);
        CreateConfigurationSection(config, ReportResource.OtherMigration, true);

        // Advanced sections are titled like the header sections, with the same platform
        // descriptions and per-platform attribute lists.
        CreateConfigurationSection(config, ReportResource.ExportAdvancedSection, string.Format(ReportResource.ExportAdvancedSection + ReportResource.PlatformHeaderFormat, EnumNameConverter.GetDescription(typeof(MigrationPlatformExport), config.MigrationPlatform)), ReportingLayoutHelper.GetAttributesForExportPlatform(config.MigrationPlatform), false);
        CreateConfigurationSection(config, ReportResource.ImportAdvancedSection, string.Format(ReportResource.ImportAdvancedSection + ReportResource.PlatformHeaderFormat, EnumNameConverter.GetDescription(typeof(MigrationPlatformImport), config.MigrationPlatformImport)), ReportingLayoutHelper.GetAttributesForImportPlatform(config.MigrationPlatformImport), false);
        
        _file.CloseContentBlock();
    }

    /// <summary>
    /// Convenience overload that forwards a null display name and a null attribute list.
    /// </summary>
    private void CreateConfigurationSection(Configuration config, string section, bool wrapSectionName)
    {
        CreateConfigurationSection(config, section, null, null, wrapSectionName);
    }

    /// <summary>
    /// Fetches the section's display-name and value pairs through GetItems, then writes a title and
    /// a table with one row per pair; an empty result still writes the title and an empty table.
    /// </summary>
    private void CreateConfigurationSection(Configuration config, string sectionName, string displayName, List<Type> propAttributes, bool wrapSectionName)
    {
        // Items are fetched before wrapping, so GetItems sees the raw section name and wrapping
        // only changes the displayed title. ToList materializes the items before any output is
        // written.
        var attrItems = ReportingLayoutHelper.GetItems(config, sectionName, propAttributes).ToList();
        if (wrapSectionName)
        {
            sectionName = ReportingLayoutConstants.WrapSectionNameForReportFormat(sectionName);
        }
        // An explicit displayName takes precedence; otherwise the section name, possibly wrapped,
        // is the title.
        _file.AddBasicTitleRow(displayName ?? sectionName);
        _file.OpenTable();

        foreach (var pair in attrItems)
        {
            _file.AddBasicOverviewRow(pair.DisplayName, pair.Value);
        }
        _file.CloseTable();
    }

    #endregion

    /// <summary>
    /// Disposing the StreamWriter flushes its buffered output and closes the file; without this
    /// call the end of the report may never be written to disk.
    /// </summary>
    public void Dispose()
    {
        this._file.Dispose();
    }
}
