/*
 * Builds the PDF migration report as a MigraDoc document. Every public writer appends headings,
 * paragraphs and tables to document.LastSection, so the report's order is simply the order in
 * which the caller invokes them. A typical run writes the global overview and overall statistics,
 * then the user summary table, then one detail page per user. GroupFailedResultsByUser should run
 * before the detail pages so that failures appear in them; a user missing from an error dictionary
 * is reported as having none. Layout comes from three table factories, each 16 cm wide, plus row
 * helpers whose short overloads only supply default spacing or color; no state is kept between
 * calls.
 */
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using mireza.Common;
using mireza.Migration.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace mireza.Migration.Report
{
    /// <summary>
    /// Stateless: every member is static and writes only into the Document or Table it is given.
    /// </summary>
    internal sealed class PdfReportWriter  // the MigraDoc (PDF) writer; 056's ReportWriter writes the HTML reports
    {
        /// <summary>
        /// Writes the global part of the report: the configuration overview under the title
        /// heading, then, after a page break, the overall statistics table. Every write goes
        /// through LastSection, so the document needs at least one section before this is called.
        /// </summary>
        public static void WriteMigrationReport(Configuration configuration, Document document, string title, TotalStatistics summaryStatistics, string tasksCount, string tasksFailedCount, string runDuration, List<UserStatistics> userStatisticsCollections)
        {
            // The configuration overview goes first so that the title heading and its
            // Global_Report bookmark open the report.
            CreateSystemReportOverview(configuration, document, title);
            CreateStatisticsOverview(document, title, summaryStatistics, tasksCount, tasksFailedCount, runDuration, userStatisticsCollections);
        }

        /// <summary>
        /// Appends the user summary: a header row, then one row per entry in
        /// userStatisticsCollections, in list order. An empty list still produces the header row.
        /// This method does not decide whether WriteUserDetails runs; it only adds a note when
        /// ProduceUserReports is false.
        /// </summary>
        public static void WriteUserStatisticsSection(Configuration configuration, Document document, string title, List<UserStatistics> userStatisticsCollections)
        {
            // Deals with Summary Statistics by User at the overview section
            document.LastSection.AddParagraph("User Summary", "Heading1").AddBookmark("UserSummary");
            document.LastSection.AddParagraph("The table bellow shows the result of the migration of each user.", "Heading2").AddBookmark("User_Summary");

            Paragraph userTableCaption = document.LastSection.AddParagraph();
            userTableCaption.Format.Alignment = ParagraphAlignment.Left;
            userTableCaption.AddText("Table below shows the result of data migration between the origin system and the destination system.");
            // Seven columns: user id, a narrow spacer, status, then the four totals.
            Table userOverviewTable = CreateUserOverviewTable();

            AddUserStatisticsHeaderRow(string.Empty, userOverviewTable);
            foreach (var user in userStatisticsCollections)
            {
                AddUserStatisticsRow(user, userOverviewTable);
            }

            document.LastSection.Add(userOverviewTable);

            // The summary table is always written; only this note depends on ProduceUserReports.
            if (!configuration.ProduceUserReports)
            {
                Paragraph userReportInfo = document.LastSection.AddParagraph();
                userReportInfo.Format.Alignment = ParagraphAlignment.Left;
                userReportInfo.AddText("Detailed user reports are disabled.");
            }
        }

        /// <summary>
        /// Writes one detail block per user in list order, each starting on a new page. The error
        /// dictionaries are only read here and are never changed.
        /// </summary>
        public static void WriteUserDetails(Configuration configuration, Document document, string title, List<UserStatistics> userStatisticsCollections, Dictionary<string, List<ItemResultExport>> userExportErrorDictionary, Dictionary<string, List<ItemResultImport>> userImportErrorDictionary)
        {
            foreach (var user in userStatisticsCollections)
            {
                WriteSingleUserDetail(configuration, document, userExportErrorDictionary, userImportErrorDictionary, user);
                // Runs after each user's block is appended and before the next user is written.
                MemoryUtils.FlushMemory(true);
            }
        }

        /// <summary>
        /// Appends one user's detail: a key/value table of times, optional configuration and
        /// per-category counts, then, on the next page, the export failures followed by the import
        /// failures. Both dictionaries are keyed by UserId and are normally filled by
        /// GroupFailedResultsByUser. A missing key and an empty list print the same 'No items
        /// failed' line.
        /// </summary>
        public static void WriteSingleUserDetail(Configuration configuration, Document document, Dictionary<string, List<ItemResultExport>> userExportErrorDictionary, Dictionary<string, List<ItemResultImport>> importResults, UserStatistics userStatistics)
        {
            document.LastSection.AddPageBreak();

            // Stays null when nothing matches; the configuration rows further down are then
            // skipped.
            UserConfiguration selectedUserConfiguration = null;
            //Select proper configuration based on user
            foreach (var userConfiguration in configuration.UserConfigurations)
            {
                // Matching uses exact, case-sensitive string equality of UserId against
                // ImportName, and an entry with ProcessUser false never matches. The first match
                // wins, so later entries with the same ImportName are ignored.
                if (userStatistics.UserId.Equals(userConfiguration.ImportName) && userConfiguration.ProcessUser)
                {
                    selectedUserConfiguration = userConfiguration;
                    break;
                }
            }

            // Bookmarks follow the pattern User_{UserId}, with _ErrorItems and _ErrorTargetItems
            // suffixes further down, so each user's sections can be targeted by name.
            document.LastSection.AddParagraph(string.Format("Migration Result of User {0}", userStatistics.UserId), "Heading2").AddBookmark(string.Format("User_{0}", userStatistics.UserId));
            // Reuses the two-column key/value layout. The same local variable is later reassigned
            // to hold the error tables.
            Table timeAndStatusTable = CreateSystemConfigurationTable();
            AddSectionHeaderRow("Time Summary", timeAndStatusTable);
            // The first row after each section header passes spacing 4 and Color.Empty, which
            // leaves a small gap under the header. Later rows use the overload with spacing 0.
            AddKeyValueRow("Status", userStatistics.Status, timeAndStatusTable, 4, Color.Empty);

            // Start and end times pass through DateTimeUtility.ParseUtcDateToLocal before display,
            // while the duration is printed with its own ToString.
            AddKeyValueRow("Export Start Time", DateTimeUtility.ParseUtcDateToLocal(userStatistics.ExportStartTime), timeAndStatusTable);
            AddKeyValueRow("Export End Time", DateTimeUtility.ParseUtcDateToLocal(userStatistics.ExportEndTime), timeAndStatusTable);
            AddKeyValueRow("Export Duration", userStatistics.ExportDuration.ToString(), timeAndStatusTable);

            //Configuration details are only shown for users listed in the configuration
            if (selectedUserConfiguration != null)
            {
                // No new header is added before these rows, so they continue under Time Summary
                // right after Export Duration.
                AddKeyValueRow("Maildata Label", selectedUserConfiguration.ObjectType.ToString(), timeAndStatusTable);
                AddKeyValueRow("Process Mail", selectedUserConfiguration.ProcessMail.ToString(), timeAndStatusTable);
                AddKeyValueRow("Process Calendar", selectedUserConfiguration.ProcessCalendar.ToString(), timeAndStatusTable);
                AddKeyValueRow("Process Contacts", selectedUserConfiguration.ProcessContacts.ToString(), timeAndStatusTable);
                AddKeyValueRow("Process Documents", selectedUserConfiguration.ProcessDocuments.ToString(), timeAndStatusTable);
                AddKeyValueRow("Export File Path", selectedUserConfiguration.ArchivePath.ToString(), timeAndStatusTable);
                AddKeyValueRow("Documents File Path", selectedUserConfiguration.DocumentsPath.ToString(), timeAndStatusTable);

                // Slave ID appears only when the run is multi-server and a matching user
                // configuration was found, because this check sits inside the null test.
                if (configuration.MultiServerMigration)
                {
                    AddKeyValueRow("Slave ID", userStatistics.SlaveId, timeAndStatusTable);
                }
            }

            AddSectionHeaderRow("Summary Statistics", timeAndStatusTable);

            // Sizes here use StringUtil.StrFormatByteSizeCustom with 2 as its second argument,
            // whereas the overall table uses GetFormattedBytes.
            AddKeyValueRow("Total Export Success", userStatistics.TotalExportSuccess.ToString(), timeAndStatusTable, 4, Color.Empty);
            AddKeyValueRow("Total Import Success", userStatistics.TotalImportSuccess.ToString(), timeAndStatusTable);
            AddKeyValueRow("Total Export Failure", userStatistics.TotalExportFailure.ToString(), timeAndStatusTable);
            AddKeyValueRow("Total Import Failure", userStatistics.TotalImportFailure.ToString(), timeAndStatusTable);
            AddKeyValueRow("Total Size Migrated", StringUtil.StrFormatByteSizeCustom(userStatistics.SizeImported, 2), timeAndStatusTable);
            AddSectionHeaderRow("Email", timeAndStatusTable);

            AddKeyValueRow("Export Success", userStatistics.EmailExportSuccess.ToString(), timeAndStatusTable, 4, Color.Empty);
            AddKeyValueRow("Import Success", userStatistics.EmailImportSuccess.ToString(), timeAndStatusTable);
            AddKeyValueRow("Export Failure", userStatistics.EmailExportFailure.ToString(), timeAndStatusTable);
            AddKeyValueRow("Import Failure", userStatistics.EmailImportFailure.ToString(), timeAndStatusTable);
            AddSectionHeaderRow("Calendar", timeAndStatusTable);

            AddKeyValueRow("Export Success", userStatistics.AppointmentExportSuccess.ToString(), timeAndStatusTable, 4, Color.Empty);
            AddKeyValueRow("Import Success", userStatistics.AppointmentImportSuccess.ToString(), timeAndStatusTable);
            AddKeyValueRow("Export Failure", userStatistics.AppointmentExportFailure.ToString(), timeAndStatusTable);
            AddKeyValueRow("Import Failure", userStatistics.AppointmentImportFailure.ToString(), timeAndStatusTable);
            AddSectionHeaderRow("Tasks", timeAndStatusTable);

            AddKeyValueRow("Export Success", userStatistics.TaskExportSuccess.ToString(), timeAndStatusTable, 4, Color.Empty);
            AddKeyValueRow("Import Success", userStatistics.TaskImportSuccess.ToString(), timeAndStatusTable);
            AddKeyValueRow("Export Failure", userStatistics.TaskExportFailure.ToString(), timeAndStatusTable);
            AddKeyValueRow("Import Failure", userStatistics.TaskImportFailure.ToString(), timeAndStatusTable);
            AddSectionHeaderRow("Notes", timeAndStatusTable);

            AddKeyValueRow("Export Success", userStatistics.NoteExportSuccess.ToString(), timeAndStatusTable, 4, Color.Empty);
            AddKeyValueRow("Import Success", userStatistics.NoteImportSuccess.ToString(), timeAndStatusTable);
            AddKeyValueRow("Export Failure", userStatistics.NoteExportFailure.ToString(), timeAndStatusTable);
            AddKeyValueRow("Import Failure", userStatistics.NoteImportFailure.ToString(), timeAndStatusTable);
            AddSectionHeaderRow("Contacts", timeAndStatusTable);

            AddKeyValueRow("Export Success", userStatistics.ContactExportSuccess.ToString(), timeAndStatusTable, 4, Color.Empty);
            AddKeyValueRow("Import Success", userStatistics.ContactImportSuccess.ToString(), timeAndStatusTable);
            AddKeyValueRow("Export Failure", userStatistics.ContactExportFailure.ToString(), timeAndStatusTable);
            AddKeyValueRow("Import Failure", userStatistics.ContactImportFailure.ToString(), timeAndStatusTable);
            AddSectionHeaderRow("Documents", timeAndStatusTable);

            AddKeyValueRow("Export Success", userStatistics.DocumentExportSuccess.ToString(), timeAndStatusTable, 4, Color.Empty);
            AddKeyValueRow("Import Success", userStatistics.DocumentImportSuccess.ToString(), timeAndStatusTable);
            AddKeyValueRow("Export Failure", userStatistics.DocumentExportFailure.ToString(), timeAndStatusTable);
            AddKeyValueRow("Import Failure", userStatistics.DocumentImportFailure.ToString(), timeAndStatusTable);
            AddSectionHeaderRow("Groups", timeAndStatusTable);

            AddKeyValueRow("Export Success", userStatistics.GroupExportSuccess.ToString(), timeAndStatusTable, 4, Color.Empty);
            AddKeyValueRow("Import Success", userStatistics.GroupImportSuccess.ToString(), timeAndStatusTable);
            AddKeyValueRow("Export Failure", userStatistics.GroupExportFailure.ToString(), timeAndStatusTable);
            AddKeyValueRow("Import Failure", userStatistics.GroupImportFailure.ToString(), timeAndStatusTable);
            AddSectionHeaderRow("Group Members", timeAndStatusTable);

            AddKeyValueRow("Export Success", userStatistics.GroupMemberExportSuccess.ToString(), timeAndStatusTable, 4, Color.Empty);
            AddKeyValueRow("Import Success", userStatistics.GroupMemberImportSuccess.ToString(), timeAndStatusTable);
            AddKeyValueRow("Export Failure", userStatistics.GroupMemberExportFailure.ToString(), timeAndStatusTable);
            AddKeyValueRow("Import Failure", userStatistics.GroupMemberImportFailure.ToString(), timeAndStatusTable);
            AddSectionHeaderRow("Other Records", timeAndStatusTable);

            AddKeyValueRow("Export Success", userStatistics.OtherExportSuccess.ToString(), timeAndStatusTable, 4, Color.Empty);
            AddKeyValueRow("Import Success", userStatistics.OtherImportSuccess.ToString(), timeAndStatusTable);
            AddKeyValueRow("Export Failure", userStatistics.OtherExportFailure.ToString(), timeAndStatusTable);
            AddKeyValueRow("Import Failure", userStatistics.OtherImportFailure.ToString(), timeAndStatusTable);
            // The Folders block has a single export-failure row and, unlike the other blocks, no
            // spaced first row.
            AddSectionHeaderRow("Folders", timeAndStatusTable);

            AddKeyValueRow("Export Failure", userStatistics.FolderExportFailure.ToString(), timeAndStatusTable);
            // The table is added to the section only here, after all its blocks, so everything
            // above becomes one table.
            document.LastSection.Add(timeAndStatusTable);

            // The error lists always begin on a fresh page after the statistics.
            document.LastSection.AddPageBreak();
            document.LastSection.AddParagraph("Items Not Exported", "Heading3").AddBookmark(string.Format("User_{0}_ErrorItems", userStatistics.UserId));

            // No key for this user means no export results were grouped under their id.
            if (!userExportErrorDictionary.ContainsKey(userStatistics.UserId))
            {
                Paragraph userExportErrors = document.LastSection.AddParagraph();
                userExportErrors.Format.Alignment = ParagraphAlignment.Left;
                userExportErrors.AddText("No items failed to export");
            }
            else
            {
                // The key is known to exist because of the check above.
                List<ItemResultExport> userErrors = userExportErrorDictionary[userStatistics.UserId];
                if (userErrors.Count > 0)
                {
                    // A new five-column table replaces the local reference. The statistics table
                    // is already in the section, so reassigning the variable leaves it there.
                    timeAndStatusTable = CreateDetailedTable();
                    AddResultsHeaderRow(string.Empty, timeAndStatusTable);
                    // Each failure adds three rows: type and id, then details, then reason.
                    foreach (ItemResultExport error in userErrors)
                    {
                        AddItemResultRows(error, timeAndStatusTable);
                    }
                    document.LastSection.Add(timeAndStatusTable);
                }
                else
                {
                    Paragraph userExportErrors = document.LastSection.AddParagraph();
                    userExportErrors.Format.Alignment = ParagraphAlignment.Left;
                    userExportErrors.AddText("No items failed to export");
                }
            }

            // Import failures follow on the same page as the export failures, with no page break
            // between them.
            document.LastSection.AddParagraph("Items Not Imported", "Heading3").AddBookmark(string.Format("User_{0}_ErrorTargetItems", userStatistics.UserId));
            if (!importResults.ContainsKey(userStatistics.UserId))
            {
                Paragraph userImportErrors = document.LastSection.AddParagraph();
                userImportErrors.Format.Alignment = ParagraphAlignment.Left;
                userImportErrors.AddText("No items failed to import");
            }
            else
            {
                List<ItemResultImport> userErrors = importResults[userStatistics.UserId];
                if (userErrors.Count > 0)
                {
                    timeAndStatusTable = CreateDetailedTable();
                    AddResultsHeaderRow(string.Empty, timeAndStatusTable);
                    foreach (ItemResultImport importError in userErrors)
                    {
                        AddItemResultRows(importError, timeAndStatusTable);
                    }
                    document.LastSection.Add(timeAndStatusTable);
                }
                else
                {
                    Paragraph userImportErrors = document.LastSection.AddParagraph();
                    userImportErrors.Format.Alignment = ParagraphAlignment.Left;
                    userImportErrors.AddText("No items failed to import");
                }
            }
        }

        /// <summary>
        /// Fills the two dictionaries that WriteSingleUserDetail reads. First, every listed user
        /// gets an empty list in each dictionary, and existing keys are kept. Then each result
        /// whose Code is neither 200 nor 201 is appended to its user's list; a result whose UserId
        /// is not a key by then is dropped. Example, starting from empty dictionaries: users a and
        /// b with exports (a,200), (a,500) and (c,404) leave a mapped to [500], b mapped to [] and
        /// no key for c.
        /// </summary>
        public static void GroupFailedResultsByUser(List<UserStatistics> userStatisticsCollections, List<ItemResultExport> exportResults, List<ItemResultImport> importResults, Dictionary<string, List<ItemResultExport>> userExportErrorDictionary, Dictionary<string, List<ItemResultImport>> userImportErrorDictionary)
        {
            foreach (var user in userStatisticsCollections)
            {
                // The ContainsKey check prevents Dictionary.Add from throwing on a duplicate
                // UserId in the list or on a key left by an earlier call.
                if (!userExportErrorDictionary.ContainsKey(user.UserId))
                {
                    userExportErrorDictionary.Add(user.UserId, new List<ItemResultExport>());
                }
                if (!userImportErrorDictionary.ContainsKey(user.UserId))
                {
                    userImportErrorDictionary.Add(user.UserId, new List<ItemResultImport>());
                }
            }

            foreach (ItemResultExport exportResult in exportResults)
            {
                // Only 200 and 201 count as success. Any other code, including 0 or 204, is
                // treated as a failure.
                if (exportResult.Code != 200 && exportResult.Code != 201 && userExportErrorDictionary.ContainsKey(exportResult.UserId))
                {
                    userExportErrorDictionary[exportResult.UserId].Add(exportResult);
                }
            }

            foreach (ItemResultImport importResult in importResults)
            {
                if (importResult.Code != 200 && importResult.Code != 201 && userImportErrorDictionary.ContainsKey(importResult.UserId))
                {
                    userImportErrorDictionary[importResult.UserId].Add(importResult);
                }
            }
        }

        /// <summary>
        /// Appends the overall statistics on a new page as one two-column table. tasksCount,
        /// tasksFailedCount, runDuration and the four percentage strings arrive preformatted and
        /// are printed as given. The counts come from summaryStatistics, one export/import
        /// success/failure group per category.
        /// </summary>
        private static void CreateStatisticsOverview(Document document, string title, TotalStatistics summaryStatistics, string tasksCount, string tasksFailedCount, string runDuration, List<UserStatistics> userStatisticsCollections)
        {
            document.LastSection.AddPageBreak();
            document.LastSection.AddParagraph("Overall Migration Result", "Heading2").AddBookmark("Report_Statistics");
            Paragraph summaryInfo = document.LastSection.AddParagraph();
            summaryInfo.Format.Alignment = ParagraphAlignment.Left;
            summaryInfo.AddText("Table bellow shows a summary of the results of data migration between the origin system and the destination system of all users with data migration enabled.");

            Table statusAndSummaryTableHeaders = CreateSystemConfigurationTable();

            // Spacing 0 keeps this first header flush with the top of the table. Headers in the
            // per-user table use the default of 11.
            AddSectionHeaderRow("Time Summary", statusAndSummaryTableHeaders, 0);
            // Controller.Stop is read when this row is written, so the status reflects the stop
            // flag at report time: Aborted if it is set, otherwise OK.
            AddKeyValueRow("Status", Controller.Stop ? "Aborted" : "OK", statusAndSummaryTableHeaders, 4, Color.Empty);

            // Counts the user statistics entries, not tasksCount, which instead feeds the agent
            // rows at the end.
            AddKeyValueRow("Tasks Performed", userStatisticsCollections.Count.ToString(), statusAndSummaryTableHeaders);
            AddKeyValueRow("Total Duration", runDuration, statusAndSummaryTableHeaders);

            AddKeyValueRow("Total Email Exports", summaryStatistics.EmailExportSuccess.ToString(), statusAndSummaryTableHeaders);
            AddKeyValueRow("Total Email Imports", summaryStatistics.EmailImportSuccess.ToString(), statusAndSummaryTableHeaders);
            AddKeyValueRow("Total Email Export Errors", summaryStatistics.EmailExportFailure.ToString(), statusAndSummaryTableHeaders);
            AddKeyValueRow("Total Email Import Errors", summaryStatistics.EmailImportFailure.ToString(), statusAndSummaryTableHeaders);

            AddKeyValueRow("Total Appointment Exports", summaryStatistics.AppointmentExportSuccess.ToString(), statusAndSummaryTableHeaders);
            AddKeyValueRow("Total Appointment Imports", summaryStatistics.AppointmentImportSuccess.ToString(), statusAndSummaryTableHeaders);
            AddKeyValueRow("Total Appointment Export Errors", summaryStatistics.AppointmentExportFailure.ToString(), statusAndSummaryTableHeaders);
            AddKeyValueRow("Total Appointment Import Errors", summaryStatistics.AppointmentImportFailure.ToString(), statusAndSummaryTableHeaders);


            AddKeyValueRow("Total Task Exports", summaryStatistics.TaskExportSuccess.ToString(), statusAndSummaryTableHeaders);
            AddKeyValueRow("Total Task Imports", summaryStatistics.TaskImportSuccess.ToString(), statusAndSummaryTableHeaders);
            AddKeyValueRow("Total Task Export Errors", summaryStatistics.TaskExportFailure.ToString(), statusAndSummaryTableHeaders);
            AddKeyValueRow("Total Task Import Errors", summaryStatistics.TaskImportFailure.ToString(), statusAndSummaryTableHeaders);

            AddKeyValueRow("Total Note Exports", summaryStatistics.NoteExportSuccess.ToString(), statusAndSummaryTableHeaders);
            AddKeyValueRow("Total Note Imports", summaryStatistics.NoteImportSuccess.ToString(), statusAndSummaryTableHeaders);
            AddKeyValueRow("Total Note Export Errors", summaryStatistics.NoteExportFailure.ToString(), statusAndSummaryTableHeaders);
            AddKeyValueRow("Total Note Import Errors", summaryStatistics.NoteImportFailure.ToString(), statusAndSummaryTableHeaders);

            AddKeyValueRow("Total Contact Exports", summaryStatistics.ContactExportSuccess.ToString(), statusAndSummaryTableHeaders);
            AddKeyValueRow("Total Contact Imports", summaryStatistics.ContactImportSuccess.ToString(), statusAndSummaryTableHeaders);
            AddKeyValueRow("Total Contact Export Errors", summaryStatistics.ContactExportFailure.ToString(), statusAndSummaryTableHeaders);
            AddKeyValueRow("Total Contact Import Errors", summaryStatistics.ContactImportFailure.ToString(), statusAndSummaryTableHeaders);

            AddKeyValueRow("Total Group Exports", summaryStatistics.GroupExportSuccess.ToString(), statusAndSummaryTableHeaders);
            AddKeyValueRow("Total Group Imports", summaryStatistics.GroupImportSuccess.ToString(), statusAndSummaryTableHeaders);
            AddKeyValueRow("Total Group Export Errors", summaryStatistics.GroupExportFailure.ToString(), statusAndSummaryTableHeaders);
            AddKeyValueRow("Total Group Import Errors", summaryStatistics.GroupImportFailure.ToString(), statusAndSummaryTableHeaders);

            AddKeyValueRow("Total Group Member Exports", summaryStatistics.GroupMemberExportSuccess.ToString(), statusAndSummaryTableHeaders);
            AddKeyValueRow("Total Group Member Imports", summaryStatistics.GroupMemberImportSuccess.ToString(), statusAndSummaryTableHeaders);
            AddKeyValueRow("Total Group Member Export Errors", summaryStatistics.GroupMemberExportFailure.ToString(), statusAndSummaryTableHeaders);
            AddKeyValueRow("Total Group Member Import Errors", summaryStatistics.GroupMemberImportFailure.ToString(), statusAndSummaryTableHeaders);

            AddKeyValueRow("Total Documents Exports", summaryStatistics.DocumentExportSuccess.ToString(), statusAndSummaryTableHeaders);
            AddKeyValueRow("Total Documents Imports", summaryStatistics.DocumentImportSuccess.ToString(), statusAndSummaryTableHeaders);
            AddKeyValueRow("Total Documents Export Errors", summaryStatistics.DocumentExportFailure.ToString(), statusAndSummaryTableHeaders);
            AddKeyValueRow("Total Documents Import Errors", summaryStatistics.DocumentImportFailure.ToString(), statusAndSummaryTableHeaders);

            AddKeyValueRow("Total Other Items Exports", summaryStatistics.OtherExportSuccess.ToString(), statusAndSummaryTableHeaders);
            AddKeyValueRow("Total Other Items Imports", summaryStatistics.OtherImportSuccess.ToString(), statusAndSummaryTableHeaders);
            AddKeyValueRow("Total Other Items Export Errors", summaryStatistics.OtherExportFailure.ToString(), statusAndSummaryTableHeaders);
            AddKeyValueRow("Total Other Items Import Errors", summaryStatistics.OtherImportFailure.ToString(), statusAndSummaryTableHeaders);

            // The percentages go through the color overload with spacing 0: success in dark green,
            // failure in dark red.
            AddKeyValueRow("Export Success Percentage", summaryStatistics.ExportSuccessPercentage, statusAndSummaryTableHeaders, Colors.DarkGreen);
            AddKeyValueRow("Export Failure Percentage", summaryStatistics.ExportFailurePercentage, statusAndSummaryTableHeaders, Colors.DarkRed);

            AddKeyValueRow("Import Success Percentage", summaryStatistics.ImportSuccessPercentage, statusAndSummaryTableHeaders, Colors.DarkGreen);
            AddKeyValueRow("Import Failure Percentage", summaryStatistics.ImportFailurePercentage, statusAndSummaryTableHeaders, Colors.DarkRed);

            // Source and destination sizes are formatted separately, from SizeExported and
            // SizeImported.
            AddKeyValueRow("Total Size Migrated (Source)", StringUtil.GetFormattedBytes(summaryStatistics.SizeExported), statusAndSummaryTableHeaders);
            AddKeyValueRow("Total Size Migrated (Destination)", StringUtil.GetFormattedBytes(summaryStatistics.SizeImported), statusAndSummaryTableHeaders);

            AddKeyValueRow("Number of Agents (MDA)", tasksCount, statusAndSummaryTableHeaders);
            AddKeyValueRow("Number of Failed Agents (MDA)", tasksFailedCount, statusAndSummaryTableHeaders);
            document.LastSection.Add(statusAndSummaryTableHeaders);
        }

        /// <summary>
        /// Overload for sections without a display name or type filter. The header shows the
        /// section name, wrapped when isSectionUncapped is true, and GetItems receives null for
        /// namesToInclude.
        /// </summary>
        private static void CreateSystemConfigurationTableSection(Configuration configuration, Table table, string sectionName, bool isSectionUncapped)
        {
            AddSystemConfigurationTableSection(configuration, table, sectionName, null, null, isSectionUncapped);
        }

        /// <summary>
        /// Passes every argument through unchanged.
        /// </summary>
        private static void CreateSystemConfigurationTableSection(Configuration configuration, Table table, string sectionName, string displayName, List<Type> namesToInclude, bool isSectionUncapped)
        {
            AddSystemConfigurationTableSection(configuration, table, sectionName, displayName, namesToInclude, isSectionUncapped);
        }

        /// <summary>
        /// Adds one block to a two-column table: a header row, then one key/value row per
        /// ReportingLayoutEntity that ReportingLayoutHelper.GetItems returns for this
        /// configuration, section name and optional type list. The header shows displayName when it
        /// is given and the section name otherwise. If GetItems returns nothing, only the header
        /// row is added.
        /// </summary>
        private static void AddSystemConfigurationTableSection(Configuration configuration, Table table, string sectionName, string displayName, List<Type> namesToInclude, bool isSectionUncapped)
        {
            //Get all reporting reflectable fields and filter the ones that matter to this section
            List<ReportingLayoutEntity> reportingEntities = ReportingLayoutHelper.GetItems(configuration, sectionName, namesToInclude).ToList();

            // Wrapping happens after the lookup, so GetItems always receives the plain section
            // name and only the displayed header changes. When displayName is set, the wrapped
            // name is never shown.
            if (isSectionUncapped)
            {
                sectionName = ReportingLayoutConstants.WrapSectionNameForReportFormat(sectionName);
            }

            // Headers here always use spacing 0, so sections in the system table sit closer
            // together than the headers of the per-user table, which use 11.
            AddSectionHeaderRow(displayName ?? sectionName, table, 0);

            //Render them as a table
            int count = 0;
            // count only records whether the first row has been written. The first entity gets
            // spacing 4 below the header and the rest get 0; for entities A, B and C, A gets 4
            // while B and C get 0.
            foreach (ReportingLayoutEntity entity in reportingEntities)
            {
                if (count == 0)
                {
                    AddKeyValueRow(entity.DisplayName, entity.Value, table, 4, Color.Empty);
                    ++count;
                }
                else
                {
                    AddKeyValueRow(entity.DisplayName, entity.Value, table);
                }
            }
        }

        /// <summary>
        /// Appends the title heading, the Global Report heading and a caption, then one two-column
        /// table built from many configuration sections in a fixed order. Platform descriptions in
        /// the headers come from EnumNameConverter.GetDescription applied to MigrationPlatform and
        /// MigrationPlatformImport.
        /// </summary>
        private static void CreateSystemReportOverview(Configuration configuration, Document document, string title)
        {
            document.LastSection.AddParagraph(title, "Heading1").AddBookmark("Global_Report");
            document.LastSection.AddParagraph("Global Report", "Heading2").AddBookmark("Document_Level_Statistics");

            Paragraph systemConfigCaption = document.LastSection.AddParagraph();
            systemConfigCaption.Format.Alignment = ParagraphAlignment.Left;
            systemConfigCaption.AddText("The table bellow presents the general settings of the Migration Tools.");
            Table SystemConfigurationTable = CreateSystemConfigurationTable();

            // The User Statistics section is filtered by the export platform's attribute types
            // plus the import platform's, gathered into one list.
            List<Type> singleReportingAttributes = ReportingLayoutHelper.GetAttributesForExportPlatform(configuration.MigrationPlatform);

            singleReportingAttributes.AddRange(ReportingLayoutHelper.GetAttributesForImportPlatform(configuration.MigrationPlatformImport));

            // Calls the Add method directly because this section needs a type list but no display
            // name.
            AddSystemConfigurationTableSection(configuration, SystemConfigurationTable, "User Statistics", null, singleReportingAttributes, false);
            CreateSystemConfigurationTableSection(configuration, SystemConfigurationTable, "Export Statistics", false);

            string platformSection = "Export Configuration";
            // The header reads 'Export Configuration (description)', and the type filter is the
            // export platform's list alone.
            CreateSystemConfigurationTableSection(configuration, SystemConfigurationTable, platformSection, string.Format(platformSection + " ({0})", EnumNameConverter.GetDescription(typeof(MigrationPlatformExport), configuration.MigrationPlatform)), ReportingLayoutHelper.GetAttributesForExportPlatform(configuration.MigrationPlatform), false);
            platformSection = "Import Configuration";
            CreateSystemConfigurationTableSection(configuration, SystemConfigurationTable, platformSection, string.Format(platformSection + " ({0})", EnumNameConverter.GetDescription(typeof(MigrationPlatformImport), configuration.MigrationPlatformImport)), ReportingLayoutHelper.GetAttributesForImportPlatform(configuration.MigrationPlatformImport), false);

            // These sections pass isSectionUncapped as true, so their displayed headers go through
            // WrapSectionNameForReportFormat.
            CreateSystemConfigurationTableSection(configuration, SystemConfigurationTable, "Summary Statistics", true);
            CreateSystemConfigurationTableSection(configuration, SystemConfigurationTable, "Time Summary", true);
            CreateSystemConfigurationTableSection(configuration, SystemConfigurationTable, "Status", true);
            CreateSystemConfigurationTableSection(configuration, SystemConfigurationTable, "Email", true);
            CreateSystemConfigurationTableSection(configuration, SystemConfigurationTable, "Calendar", true);
            CreateSystemConfigurationTableSection(configuration, SystemConfigurationTable, "Tasks", true);
            CreateSystemConfigurationTableSection(configuration, SystemConfigurationTable, "Notes", true);
            CreateSystemConfigurationTableSection(configuration, SystemConfigurationTable, "Contacts", true);
            CreateSystemConfigurationTableSection(configuration, SystemConfigurationTable, "Documents", true);
            CreateSystemConfigurationTableSection(configuration, SystemConfigurationTable, "Groups", true);
            CreateSystemConfigurationTableSection(configuration, SystemConfigurationTable, "Group Members", true);
            CreateSystemConfigurationTableSection(configuration, SystemConfigurationTable, "Document Level", true);
            CreateSystemConfigurationTableSection(configuration, SystemConfigurationTable, "Other Items", true);

            // These two reuse the platform filters under different section names, which changes
            // the names that GetItems is given.
            platformSection = "Config specific to Export";
            CreateSystemConfigurationTableSection(configuration, SystemConfigurationTable, platformSection, string.Format(platformSection + " ({0})", EnumNameConverter.GetDescription(typeof(MigrationPlatformExport), configuration.MigrationPlatform)), ReportingLayoutHelper.GetAttributesForExportPlatform(configuration.MigrationPlatform), false);
            platformSection = "Config specific to Import";
            CreateSystemConfigurationTableSection(configuration, SystemConfigurationTable, platformSection, string.Format(platformSection + " ({0})", EnumNameConverter.GetDescription(typeof(MigrationPlatformImport), configuration.MigrationPlatformImport)), ReportingLayoutHelper.GetAttributesForImportPlatform(configuration.MigrationPlatformImport), false);
            document.LastSection.Add(SystemConfigurationTable);
        }

        /// <summary>
        /// Two columns, 6 cm for the key and 10 cm for the value, 16 cm in all.
        /// AddSectionHeaderRow's MergeRight = 1 spans exactly these two.
        /// </summary>
        private static Table CreateSystemConfigurationTable()
        {
            Table table = new Table();
            table.AddColumn(Unit.FromCentimeter(6)).Format.Alignment = ParagraphAlignment.Left;
            table.AddColumn(Unit.FromCentimeter(10)).Format.Alignment = ParagraphAlignment.Left;
            return table;
        }

        /// <summary>
        /// Widths 3.8 + 0.5 + 6.0 + 1.4 + 1.4 + 1.5 + 1.4 add up to 16 cm, matching the other
        /// tables. The column order must match AddUserStatisticsHeaderRow and AddUserStatisticsRow,
        /// which address Cells[0] through Cells[6].
        /// </summary>
        private static Table CreateUserOverviewTable()
        {
            Table table = new Table();
            table.AddColumn(Unit.FromCentimeter(3.8)).Format.Alignment = ParagraphAlignment.Left;
            table.AddColumn(Unit.FromCentimeter(0.5)).Format.Alignment = ParagraphAlignment.Center;
            table.AddColumn(Unit.FromCentimeter(6.0)).Format.Alignment = ParagraphAlignment.Left;
            table.AddColumn(Unit.FromCentimeter(1.4)).Format.Alignment = ParagraphAlignment.Center;
            table.AddColumn(Unit.FromCentimeter(1.4)).Format.Alignment = ParagraphAlignment.Center;
            table.AddColumn(Unit.FromCentimeter(1.5)).Format.Alignment = ParagraphAlignment.Center;
            table.AddColumn(Unit.FromCentimeter(1.4)).Format.Alignment = ParagraphAlignment.Center;

            return table;
        }

        /// <summary>
        /// Five columns totalling 16 cm: a 0.5 cm spacer, two 2 cm columns, then two 5.75 cm
        /// columns that the row helpers merge for message, details and reason.
        /// </summary>
        private static Table CreateDetailedTable()
        {
            Table table = new Table();
            table.AddColumn(Unit.FromCentimeter(0.5)).Format.Alignment = ParagraphAlignment.Center;
            table.AddColumn(Unit.FromCentimeter(2)).Format.Alignment = ParagraphAlignment.Left;
            table.AddColumn(Unit.FromCentimeter(2)).Format.Alignment = ParagraphAlignment.Left;
            table.AddColumn(Unit.FromCentimeter(5.75)).Format.Alignment = ParagraphAlignment.Left;
            table.AddColumn(Unit.FromCentimeter(5.75)).Format.Alignment = ParagraphAlignment.Left;
            return table;
        }

        /// <summary>
        /// Default spacing of 5 points above each header cell.
        /// </summary>
        public static void AddResultsHeaderRow(string description, Table table)
        {
            AddResultsHeaderRow(description, table, 5);
        }

        /// <summary>
        /// Writes the header of the item error table: a blank spacer cell, Type, Id, and Message
        /// spanning columns 3 and 4 through MergeRight = 1. The merge means the table needs five
        /// columns. A gray bottom border separates the header from the item rows.
        /// </summary>
        public static void AddResultsHeaderRow(string description, Table table, int spacing)
        {
            Row row = table.AddRow();
            row.Borders.Bottom.Color = Colors.Gray;

            Paragraph paragraph0 = row.Cells[0].AddParagraph();
            paragraph0.Format.SpaceBefore = (Unit)spacing;
            paragraph0.AddFormattedText(string.Empty, TextFormat.Bold);
            paragraph0.Format.SpaceAfter = (Unit)4;

            Paragraph paragraph1 = row.Cells[1].AddParagraph();
            paragraph1.Format.SpaceBefore = (Unit)spacing;
            paragraph1.AddFormattedText("Type", TextFormat.Bold);
            paragraph1.Format.SpaceAfter = (Unit)4;

            Paragraph paragraph2 = row.Cells[2].AddParagraph();
            paragraph2.Format.SpaceBefore = (Unit)spacing;
            paragraph2.AddFormattedText("Id", TextFormat.Bold);
            paragraph2.Format.SpaceAfter = (Unit)4;

            Cell cell3 = row.Cells[3];
            cell3.MergeRight = 1;
            Paragraph paragraph3 = cell3.AddParagraph();
            paragraph3.Format.SpaceBefore = (Unit)spacing;
            paragraph3.AddFormattedText("Message", TextFormat.Bold);
            paragraph3.Format.SpaceAfter = (Unit)4;
        }

        /// <summary>
        /// Default spacing of 3 points.
        /// </summary>
        public static void AddItemResultRows(ItemResult errorItem, Table table)
        {
            AddItemResultRows(errorItem, table, 3);
        }

        /// <summary>
        /// Writes one failed item as three rows. Row one holds a spacer paragraph with spacing+2 in
        /// column 0, DetailedType in column 1, and the id in column 2 merged through column 4. Row
        /// two holds Details and row three holds Reason, in dark red, each spanning columns 3 and
        /// 4. With the default spacing of 3, the spacer gets 5.
        /// </summary>
        public static void AddItemResultRows(ItemResult errorItem, Table table, int spacing)
        {
            Row row = table.AddRow();
            row.Cells[0].AddParagraph().Format.SpaceBefore = (Unit)(spacing + 2);

            Cell cell = row.Cells[1];
            Paragraph paragraph0 = cell.AddParagraph();
            paragraph0.Format.SpaceBefore = (Unit)spacing;
            paragraph0.AddText(errorItem.DetailedType);

            cell = row.Cells[2];
            // MergeRight = 2 spans columns 2 to 4, giving the id the whole right side of the row.
            cell.MergeRight = 2;

            Paragraph paragraph1 = cell.AddParagraph();
            paragraph1.Format.SpaceBefore = (Unit)spacing;
            string id = errorItem.Id;

            // When the id ends with Constants.EXCHANGEONLINE followed by this item's UserId, that
            // whole suffix is cut off and only the leading part is printed.
            if (id.EndsWith(Constants.EXCHANGEONLINE + errorItem.UserId))
            {
                id = id.Substring(0, id.Length - (Constants.EXCHANGEONLINE + errorItem.UserId).Length);
            }
            // Every hyphen followed by three digits becomes -0xx, scanning left to right without
            // overlap. Example: abc-123-4567 becomes abc-0xx-0xx7, because -123 and -456 match and
            // the trailing 7 is left.
            paragraph1.AddText(Regex.Replace(id, "-[0-9][0-9][0-9]", "-0xx"));

            // The following rows leave columns 0 to 2 empty, so details and reason line up under
            // the Message header.
            row = table.AddRow();
            cell = row.Cells[3];
            cell.MergeRight = 1;

            Paragraph paragraph2 = cell.AddParagraph();
            paragraph2.Format.SpaceBefore = (Unit)spacing;
            paragraph2.AddText(errorItem.Details);

            row = table.AddRow();
            cell = row.Cells[3];
            cell.MergeRight = 1;
            Paragraph paragraph3 = cell.AddParagraph();
            paragraph3.Format.SpaceBefore = (Unit)spacing;
            paragraph3.Format.Font.Color = Colors.DarkRed;
            paragraph3.AddText(errorItem.Reason);
        }

        /// <summary>
        /// Default spacing of 5 points.
        /// </summary>
        public static void AddUserStatisticsHeaderRow(string description, Table table)
        {
            AddUserStatisticsHeaderRow(description, table, 5);
        }

        /// <summary>
        /// Writes the seven bold header labels of the user summary table, one per column, in the
        /// order set by CreateUserOverviewTable. Column 1 gets an empty label over the narrow
        /// spacer, and a gray bottom border closes the row.
        /// </summary>
        public static void AddUserStatisticsHeaderRow(string description, Table table, int spacing)
        {
            Row row = table.AddRow();
            Cell cell0 = row.Cells[0];
            row.Borders.Bottom.Color = Colors.Gray;

            Paragraph paragraph0 = cell0.AddParagraph();
            paragraph0.Format.SpaceBefore = (Unit)spacing;
            paragraph0.AddFormattedText("User ID", TextFormat.Bold);
            paragraph0.Format.SpaceAfter = (Unit)4;

            cell0 = row.Cells[1];
            Paragraph paragraph1 = cell0.AddParagraph();
            paragraph1.Format.SpaceBefore = (Unit)spacing;
            paragraph1.AddFormattedText(string.Empty, TextFormat.Bold);
            paragraph1.Format.SpaceAfter = (Unit)4;

            cell0 = row.Cells[2];
            Paragraph paragraph2 = cell0.AddParagraph();
            paragraph2.Format.SpaceBefore = (Unit)spacing;
            paragraph2.AddFormattedText("Status", TextFormat.Bold);
            paragraph2.Format.SpaceAfter = (Unit)4;

            cell0 = row.Cells[3];
            Paragraph paragraph3 = cell0.AddParagraph();
            paragraph3.Format.SpaceBefore = (Unit)spacing;
            paragraph3.AddFormattedText("Total Export Success", TextFormat.Bold);
            paragraph3.Format.SpaceAfter = (Unit)4;

            cell0 = row.Cells[4];
            Paragraph paragraph4 = cell0.AddParagraph();
            paragraph4.Format.SpaceBefore = (Unit)spacing;
            paragraph4.AddFormattedText("Total Import Success", TextFormat.Bold);
            paragraph4.Format.SpaceAfter = (Unit)4;

            cell0 = row.Cells[5];
            Paragraph paragraph5 = cell0.AddParagraph();
            paragraph5.Format.SpaceBefore = (Unit)spacing;
            paragraph5.AddFormattedText("Total Export Failure", TextFormat.Bold);
            paragraph5.Format.SpaceAfter = (Unit)4;

            cell0 = row.Cells[6];
            Paragraph paragraph6 = cell0.AddParagraph();
            paragraph6.Format.SpaceBefore = (Unit)spacing;
            paragraph6.AddFormattedText("Total Import Failure", TextFormat.Bold);
            paragraph6.Format.SpaceAfter = (Unit)4;
        }

        public static void AddUserStatisticsRow(UserStatistics user, Table userOverviewTable)
        {
            AddUserStatisticsRow(user, userOverviewTable, 5);
        }

        /// <summary>
        /// Writes one user's row: UserId, an empty spacer paragraph with spacing+2, Status, then
        /// TotalExportSuccess and TotalImportSuccess in dark green and TotalExportFailure and
        /// TotalImportFailure in dark red. The cell indexes must stay in step with
        /// AddUserStatisticsHeaderRow.
        /// </summary>
        public static void AddUserStatisticsRow(UserStatistics user, Table userOverviewTable, int spacing)
        {
            Row row = userOverviewTable.AddRow();
            Paragraph userId = row.Cells[0].AddParagraph();
            userId.Format.SpaceBefore = (Unit)spacing;
            userId.AddText(user.UserId);

            row.Cells[1].AddParagraph().Format.SpaceBefore = (Unit)(spacing + 2);

            //Status text
            Paragraph userStatus = row.Cells[2].AddParagraph();
            userStatus.Format.SpaceBefore = (Unit)spacing;
            userStatus.AddText(user.Status);

            Paragraph totalSuccessExport = row.Cells[3].AddParagraph();
            totalSuccessExport.Format.SpaceBefore = (Unit)spacing;
            totalSuccessExport.Format.Font.Color = Colors.DarkGreen;
            totalSuccessExport.AddText(user.TotalExportSuccess.ToString());

            Paragraph totalSuccessImport = row.Cells[4].AddParagraph();
            totalSuccessImport.Format.SpaceBefore = (Unit)spacing;
            totalSuccessImport.Format.Font.Color = Colors.DarkGreen;
            totalSuccessImport.AddText(user.TotalImportSuccess.ToString());

            Paragraph totalFailureExport = row.Cells[5].AddParagraph();
            totalFailureExport.Format.SpaceBefore = (Unit)spacing;
            totalFailureExport.Format.Font.Color = Colors.DarkRed;
            totalFailureExport.AddText(user.TotalExportFailure.ToString());

            Paragraph totalFailureImport = row.Cells[6].AddParagraph();
            totalFailureImport.Format.SpaceBefore = (Unit)spacing;
            totalFailureImport.Format.Font.Color = Colors.DarkRed;
            totalFailureImport.AddText(user.TotalImportFailure.ToString());
        }

        /// <summary>
        /// Default spacing of 11, used by the per-user table; the global tables pass 0.
        /// </summary>
        public static void AddSectionHeaderRow(string description, Table table)
        {
            AddSectionHeaderRow(description, table, 11);
        }

        /// <summary>
        /// Adds a gray, bold, 11-point label spanning two columns through MergeRight = 1, with a
        /// gray bottom border. spacing sets the gap above the label and 3 points are fixed below
        /// it. The table must have at least two columns.
        /// </summary>
        public static void AddSectionHeaderRow(string description, Table table, int spacing)
        {
            Row row = table.AddRow();
            row.Borders.Bottom.Color = Colors.Gray;
            Cell cell0 = row.Cells[0];
            cell0.MergeRight = 1;

            Paragraph paragraph0 = cell0.AddParagraph();
            paragraph0.Format.SpaceBefore = (Unit)spacing;
            paragraph0.Format.SpaceAfter = (Unit)3;
            paragraph0.Format.Font.Color = Colors.Gray;
            paragraph0.Format.Font.Size = (Unit)11;
            paragraph0.AddFormattedText(description, TextFormat.Bold);
        }

        /// <summary>
        /// Colored value row with spacing 0.
        /// </summary>
        public static void AddKeyValueRow(string description, string value, Table table, Color color)
        {
            AddKeyValueRow(description, value, table, 0, color);
        }

        /// <summary>
        /// Plain row with spacing 0 and the default font color.
        /// </summary>
        public static void AddKeyValueRow(string description, string value, Table table)
        {
            AddKeyValueRow(description, value, table, 0, Color.Empty);
        }

        /// <summary>
        /// Adds one row: the description and a colon in column 0, the value in column 1. The same
        /// spacing is applied above both cells so they stay aligned. Color.Empty leaves the value's
        /// font color untouched; any other color applies to the value only, never to the
        /// description. Example: ('Status', 'OK', t, 4, Color.Empty) prints 'Status:' and 'OK' 4
        /// points below the previous row.
        /// </summary>
        public static void AddKeyValueRow(string description, string value, Table table, int spacing, Color color)
        {
            Row row = table.AddRow();
            Paragraph cell0 = row.Cells[0].AddParagraph();

            cell0.Format.SpaceBefore = (Unit)spacing;
            cell0.AddText(description);
            // The colon is added as a separate text run, so callers pass labels without it.
            cell0.AddText(":");

            cell0 = row.Cells[1].AddParagraph();
            cell0.Format.SpaceBefore = (Unit)spacing;
            if (color != Color.Empty)
            {
                cell0.Format.Font.Color = color;
            }
            cell0.AddText(value);
        }
    }
}
