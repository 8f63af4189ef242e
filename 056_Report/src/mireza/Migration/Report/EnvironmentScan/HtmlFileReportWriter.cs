/*
 * Builds an HTML environment-scan report in two phases that share a temporary row file in the
 * output folder. Each per-user call appends one formatted row to that file under a named mutex.
 * The summary call then writes the main page, under a static lock: header, sorted report links,
 * summary tables and a footer. It next copies the stored rows in, adds the notes and deletes the
 * row file. The constructor picks the row, footer and notes templates once from the export
 * platform, so every row matches the footer's columns. All rows must be written before the
 * summary, because the summary consumes and removes the row file.
 */
#region using

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using mireza.Common;
using mireza.Common.Extensions;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.Dropbox;
using mireza.Migration.Core.EnvironmentScan.GoogleDrive;
using mireza.Migration.Core.EnvironmentScan.Report;
using mireza.Migration.Core.EnvironmentScan.SharePoint;
using File = System.IO.File;
using Path = System.IO.Path;

using NLog;

#endregion

namespace mireza.Migration.Report.EnvironmentScan
{
    /// <inheritdoc />
    public class HtmlFileReportWriter : IHtmlFileReportWriter
    {
        #region Private Fields

        private readonly Logger logger = LogManager.GetLogger(nameof(HtmlFileReportWriter));

        /// <summary>
        /// Static, so it is shared by every instance in the process; it serializes summary writes
        /// only, while row appends use the named mutex instead.
        /// </summary>
        private static readonly object SyncRoot = new object();

        private readonly Configuration Configuration;
        private readonly MigrationPlatformExport migrationPlatform;
        private readonly MigrationPlatformImport migrationPlatformImport;
        private readonly string OutputFolderPath;

        /// <summary>
        /// The three templates are filled once by SetTemplate. The row template's placeholders must
        /// match, in count and order, the arguments WriteHtmlRowAsync passes for the same platform.
        /// The footer template takes a single argument, the limitation message.
        /// </summary>
        private string reportTemplateFooter;
        private string reportTemplateFooterSummary;
        private string reportTemplateRow;
        /// <summary>
        /// The temporary row file depends only on the output folder and the application name, so
        /// every writer built with the same two values appends to, and later consumes, the same
        /// file.
        /// </summary>
        private readonly string rowFilenameWithPath;
        /// <summary>
        /// Shown as a tooltip on the error count only when that count is above zero.
        /// </summary>
        private readonly string toolTipErrorCounterText = Resources.HtmlReportErrorTooltip;

        #endregion

        #region Public Constructors

        public HtmlFileReportWriter(Configuration configuration, string outputFolderPath)
        {
          
            OutputFolderPath = outputFolderPath;
            
            // For example, an application named Scan in folder C:\Out gives C:\Out\Scan_ followed
            // by the temporary-file extension resource.
            rowFilenameWithPath = Path.Combine(outputFolderPath, configuration.ApplicationName + ($"_{Resources.HtmlReportTempFileFilenameExtesion}"));
            Configuration = configuration;
            migrationPlatform = Configuration.MigrationPlatform;
            migrationPlatformImport = Configuration.MigrationPlatformImport;

            // Must run here, before any row is written; an unsupported platform gets empty row and
            // footer templates and the advanced-information warning as its notes.
            SetTemplate(migrationPlatform);
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Reads ReportFileName on each call, so setting that property before
        /// WriteFileReportSummary changes which file the summary overwrites.
        /// </summary>
        private string ReportFilePath()
        {
            return Path.Combine(OutputFolderPath, ReportFileName);
        }

        public string ReportFileName { get; set; } = $"{Resources.HtmlReportMainFilenameBase}.html";

        /// <summary>
        /// Appends one user's row to the shared temporary file. Any exception from inside is logged
        /// rather than thrown, so that user's row is simply absent from the final report. This
        /// includes an unsupported platform or a context of the wrong type.
        /// </summary>
        public void WriteSingleUserFileReportRow(ScanProcessUserContextBase userContext)
        {
            try
            {
                // A named, cross-process lock is taken rather than the static SyncRoot, because
                // rows may come from several processes sharing the temporary file. An infinite timeout
                // waits with no limit, so a holder that never releases would block every writer.
                MutexLocker.LockAndExecute(
                    () =>
                        {
                            logger.Debug(Resources.HtmlReportOutputFileRowWriterMessageEnter);
                            // Opened in append mode, so the first row creates the file and later
                            // rows add to its end; the writer is disposed, and the data flushed,
                            // before the mutex is released.
                            using (var sw = new StreamWriter(rowFilenameWithPath, true))
                            {
                                // Only a completed scan's status is set again here, to zero-items or
                                // success; a failed, not-run or interrupted status is kept as it is.
                                if (userContext.ScanStatus == ScanProcessUserContextBase.ScanProcessStatus.Completed || userContext.ScanStatus == ScanProcessUserContextBase.ScanProcessStatus.NoData)
                                {
                                    // This changes the caller's context. A Completed scan with
                                    // IsZeroItems true becomes NoData, and a NoData scan with
                                    // IsZeroItems false becomes Completed. ScanStatusDescription,
                                    // written into the row, then reflects the corrected status.
                                    userContext.ScanStatus = userContext.IsZeroItems
                                                  ? ScanProcessUserContextBase.ScanProcessStatus.NoData
                                                  : ScanProcessUserContextBase.ScanProcessStatus.Completed;
                                }

                                // Blocks until the row is written so the file is complete before
                                // the lock is released; failures arrive wrapped in an
                                // AggregateException and end in the catch below.
                                WriteHtmlRowAsync(userContext, sw).Wait();
                            }

                            logger.Debug(Resources.HtmlReportOutputFileRowWriterMessageExit);
                        },
                    $"Lock_{Configuration.ApplicationName}",
                    timeout: System.Threading.Timeout.InfiniteTimeSpan);
            }
            catch (Exception ex)
            {
                logger.Error(ex, Resources.HtmlReportOutputFileRowWriterErrorMessage);
            }
        }

        /// <summary>
        /// Overwrites the main report file. It writes the header, the links to the other reports
        /// and the summary tables. It then adds the platform footer, copies every stored row and
        /// adds the notes. Errors are logged, not thrown.
        /// </summary>
        public void WriteFileReportSummary(FileReportDataBase analysisData, DateTime datetime, List<string> reports)
        {
            try
            {
                lock (SyncRoot)
                {
                    logger.Debug(Resources.HtmlReportOutputFileWriterFldrOpeningMessage);
                    // Not in append mode, so an existing report of the same name is replaced, not
                    // extended.
                    using (var sw = new StreamWriter(ReportFilePath()))
                    {
                        sw.AddHtmlHeader();
                        

                        // The permissions flag comes from IncludePermissions and is true only for
                        // a file-scan migration.
                        sw.AddFullReportHeader(Resources.HtmlReportProductTitle, Configuration.CustomImagePath, Configuration.ExportDomain, datetime.FormatAsFolderString(), IncludePermissions());
                        sw.OpenContentBlock("Reports", string.Empty);
                        sw.WriteLine($"<!-- START FILE REPORT LINKS SECTION -->");
                        sw.WriteLine(string.Format(Resources.HtmlReportApplicationVersionLineFormat, VersionHelper.GetAppVersionString()));
                        sw.WriteLine(string.Format(Resources.HtmlReportMigrationPlatformLineFormat, Configuration.MigrationPlatform.GetDescription()));
                        sw.WriteLine($"<br />");
                        sw.WriteLine($"<div id='dvSectionFileReportLink'> &nbsp; &nbsp;");

                        // A null or empty list writes no link list, and the rest of the page is
                        // still produced.
                        if (reports != null && reports.Count > 0)
                        {
                            sw.WriteLine($"<ul>");
                            // Names are sorted with the default string comparer and HTML-encoded
                            // both in the link target and in its text.
                            reports.OrderBy(x => x).ToList().ForEach(x => sw.WriteLine($"<li><a href=\"{WebUtility.HtmlEncode(x)}\">{WebUtility.HtmlEncode(x)}</a></li>"));
                            
                        }
                        sw.WriteLine($"</div>");

                        // VERSIONING SECTION ------------------------------------
                        sw.OpenContentBlock($"{Resources.HtmlReportVersionSectionTitle}", $"{Resources.HtmlReportVersionSectionTitle}");

                        // The summary tables are written inside the versioning block opened above
                        // and closed right after.
                        WriteSummaryInternal(analysisData, sw);
                        sw.CloseContentBlock();

                        string exportLimisationMessage = string.Empty;

                        // The flags are tested in order. With both set, only the Office365 message
                        // is used. With neither set, the footer receives an empty string.
                        if (analysisData.MigrationLimit.HasFlag(MigrationLimitType.Office365OverLimit))
                        {
                            exportLimisationMessage = string.Format(Resources.HtmlReportProfileWarningGroupLimittionNoteFormat, 5000);
                        }
                        else if (analysisData.MigrationLimit.HasFlag(MigrationLimitType.SharedDriveOverLimit))
                        {
                            exportLimisationMessage = string.Format(Resources.HtmlReportProfileWarningFileLimittionNoteFormat, 400000);
                        }
                       

                        // The footer template is used as a composite format with the limitation
                        // message as its only argument, so any literal braces in it must be
                        // doubled.
                        sw.Write(reportTemplateFooter, exportLimisationMessage);

                        #region Write Out Row Data

                        // When no row was written, the file does not exist, and both the row copy
                        // and the notes footer are skipped.
                        if (File.Exists(rowFilenameWithPath))
                        {
                            using (var sr = new StreamReader(rowFilenameWithPath))
                            {
                                string line;
                                // Each line is written with Write, so the temporary file's line
                                // breaks are not carried into the report.
                                while ((line = sr.ReadLine()) != null)
                                {
                                    sw.Write(line);
                                }
                            }

                            sw.Write(reportTemplateFooterSummary);

                            // Delete the report file.
                            File.Delete(rowFilenameWithPath);
                            logger.Debug(Resources.HtmlReportTemporaryRowFileDeletedInformation);
                        }
                        else
                        {
                            logger.Debug(Resources.HtmlReportTemporaryRowFileNotFoundInformationFormat, rowFilenameWithPath);
                        }

                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, Resources.HtmlReportMainWriterMessageWritingPageEnd);
            }
        }

        /// <summary>
        /// Builds one HTML row for a user by filling the platform's row template, then writes it to
        /// the given writer. Platforms not listed throw NotImplementedException, which the calling
        /// row writer logs.
        /// </summary>
        private async Task WriteHtmlRowAsync(ScanProcessUserContextBase userContext, StreamWriter sw)
        {
            string data = "";

            // Encoding happens before any markup is added, so the only unencoded HTML in the name
            // cell is the strike-through span.
            string encodedExportName = WebUtility.HtmlEncode(userContext.ExportName);
            string rootFolder = WebUtility.HtmlEncode(userContext.RootFolder);
            string exportName = encodedExportName;
            // A user over the import platform's limits has the name shown crossed out.
            if (OverLimitChecker.CheckLimits(migrationPlatformImport, userContext))
            {
                exportName = $"<span class=\"crossedText\">{encodedExportName}</span>";
            }

            // The cases mirror SetTemplate, so each argument list fits the template chosen for the
            // same platform.
            switch (migrationPlatform)
            {
                case MigrationPlatformExport.Box:
                case MigrationPlatformExport.FileSystem:
                case MigrationPlatformExport.Dropbox:
                    data = string.Format(
                    reportTemplateRow,
                    exportName,
                    rootFolder,
                    userContext.UserFilesCount,
                    userContext.UserFoldersCount,
                    StringUtil.StrFormatByteSizeCustom(userContext.TotalFileSize, 2),
                    userContext.TotalSkippedFilesCount,
                    userContext.TotalPermissionCount,
                    userContext.ScanStatusDescription);
                    break;
                case MigrationPlatformExport.SharePoint2013:
                case MigrationPlatformExport.Office365:
                    // These platforms require a SharePointScanProcessUserContext. With any other
                    // type the cast yields null and the property access throws.
                    var sharepointTeamContext =  userContext as SharePointScanProcessUserContext;
                    data = string.Format(
                   reportTemplateRow,
                    sharepointTeamContext.IsTeamSite ? WebUtility.HtmlEncode(sharepointTeamContext.SiteTitle) : exportName,
                   rootFolder,
                   userContext.UserFilesCount,
                   userContext.UserFoldersCount,
                   StringUtil.StrFormatByteSizeCustom(userContext.TotalFileSize, 2),
                   userContext.TotalSkippedFilesCount,
                   userContext.TotalPermissionCount,
                   sharepointTeamContext.TotalUserLibraries,
                   sharepointTeamContext.TotalUserCheckedOutFiles,
                   sharepointTeamContext.TotalSiteCollectionAdministrators,
                     userContext.ScanStatusDescription);
                    break;
                // Like the case above, but with the external permission count placed between
                // checked-out files and site collection administrators.
                case MigrationPlatformExport.SharePoint2016:
                    // Here too the context must be a SharePointScanProcessUserContext, as the cast
                    // result is used without a check.
                    var teamContext =  userContext as SharePointScanProcessUserContext;
                    data = string.Format(
                   reportTemplateRow,
                   teamContext.IsTeamSite ? WebUtility.HtmlEncode(teamContext.SiteTitle) : exportName,
                   rootFolder,
                   userContext.UserFilesCount,
                   userContext.UserFoldersCount,
                   StringUtil.StrFormatByteSizeCustom(userContext.TotalFileSize, 2),
                   userContext.TotalSkippedFilesCount,
                   userContext.TotalPermissionCount,
                   teamContext.TotalUserLibraries,
                   teamContext.TotalUserCheckedOutFiles,
                   teamContext.TotalUserExternalPermissionCount,
                   teamContext.TotalSiteCollectionAdministrators,
                     userContext.ScanStatusDescription);
                    break;

                // Adds the externally shared and externally owned counts before the status; the
                // context must be a GoogleDriveScanProcessUserContext.
                case MigrationPlatformExport.GoogleAppsMigration:
                    var googleDriveUserContext = userContext as GoogleDriveScanProcessUserContext;
                     data = string.Format(
                   reportTemplateRow,
                    exportName,
                   rootFolder,
                   userContext.UserFilesCount,
                   userContext.UserFoldersCount,
                   StringUtil.StrFormatByteSizeCustom(userContext.TotalFileSize, 2),
                   userContext.TotalSkippedFilesCount,
                   userContext.TotalPermissionCount,
                   googleDriveUserContext.SharedExternally,
                   googleDriveUserContext.OwnedExternally,
                     userContext.ScanStatusDescription);
                    break;

                default:
                    throw new NotImplementedException(Resources.HtmlReportPlatformNotImplementedMessage);
            }

            // Written without a line terminator, so consecutive rows in the temporary file run
            // together.
            await sw.WriteAsync(data).ConfigureAwait(false);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes the summary tables: the unique counts with the optional date range, then the
        /// totals, then a section chosen by the export platform. Box, and any platform not matched
        /// below, gets no extra section.
        /// </summary>
        public void WriteSummaryInternal(FileReportDataBase analysisData, StreamWriter sw)
        {
            sw.AddBasicTitleRow(Resources.HtmlReportVersionDetailsMainTitle);
            sw.OpenTable();
            // The modified-date range appears only when both From and To have values.
            if (analysisData.From != null)
            {
                if (analysisData.To != null)
                {
                    sw.AddBasicOverviewRow(Resources.HtmlReportFolderModifiedFromLable, analysisData.From.Value.ToString("yyyy/MM/dd hh:mm"));
                    sw.AddBasicOverviewRow(Resources.HtmlReportFolderModifiedToLable, analysisData.To.Value.ToString("yyyy/MM/dd hh:mm"));
                }
            }
            sw.AddBasicOverviewRow(Resources.HtmlReportUniqueFileCountLable, analysisData.UniqueFileCount.ToString());
            sw.AddBasicOverviewRow(Resources.HtmlReportUniqueFolderCountLabel, analysisData.UniqueFolderCount.ToString());
            sw.AddBasicOverviewRow(Resources.HtmlReportUniqueDataSizeMbLable, StringUtil.StrFormatByteSizeCustom(analysisData.UniqueFileSize, 2));
            sw.AddBasicOverviewRow(Resources.HtmlReportSkippedFileCountLabel, analysisData.TotalSkippedFilesCount.ToString());
            sw.AddBasicOverviewRow(Resources.HtmlReportSkippedOverlimitCountLabel, analysisData.LimitationCount.ToString());
            // A non-zero error count gets the explanatory tooltip; zero is shown as a plain row.
            if (analysisData.ErrorCount > 0)
            {
                sw.AddOverviewRowWithToolTip(Resources.HtmlReportExportErrorCountLabel, analysisData.ErrorCount.ToString(), toolTipErrorCounterText);
               
            }
            else
            {
                sw.AddBasicOverviewRow(Resources.HtmlReportExportErrorCountLabel, analysisData.ErrorCount.ToString());
            }

            sw.CloseTable();

            // An empty title row separates the unique-count table from the totals table.
            sw.AddBasicTitleRow(string.Empty);

            sw.OpenTable();
            sw.AddBasicOverviewRow(Resources.HtmlReportTotalDataSizeMbLabel, StringUtil.StrFormatByteSizeCustom(analysisData.TotalFileSize, 2));
            sw.AddBasicOverviewRow(Resources.HtmlReportTotalFileCountLabel, analysisData.TotalFileCount.ToString());
            sw.AddBasicOverviewRow(Resources.HtmlReportFolderCountLabel, analysisData.TotalFolderCount.ToString());
            sw.AddBasicOverviewRow(Resources.HtmlReportPermissionCountLabel, analysisData.TotalPermissionCount.ToString());

            // The external permission row is only written for these four platforms.
            if (migrationPlatform == MigrationPlatformExport.Dropbox ||
                migrationPlatform == MigrationPlatformExport.FileSystem ||
                migrationPlatform == MigrationPlatformExport.GoogleAppsMigration ||
                migrationPlatform == MigrationPlatformExport.SharePoint2016)
            {
                sw.AddBasicOverviewRow(Resources.HtmlReportExternalPermissionCountLabel, analysisData.TotalExternalPermissionCount.ToString());
            }

            sw.CloseTable();

            switch (migrationPlatform)
            {
                case MigrationPlatformExport.GoogleAppsMigration:
                    // The Google Drive and Dropbox sections use the cast result without a check,
                    // so the data must be of the matching report type.
                    var gdReportData = analysisData as GoogleDriveReportAnalysisData;
                    sw.AddBasicTitleRow(Resources.HtmlReportGoogleDriveShareDrivesSectionTitle);

                    sw.OpenTable();
                    sw.AddBasicOverviewRow(Resources.HtmlReportOwnedByExternalUserCountLabel, gdReportData.FileCountOwnedExternally.ToString());
                    sw.AddBasicOverviewRow(Resources.HtmlReportSharedToDomainCountLabel, gdReportData.FileCountSharedExternally.ToString());
                    sw.AddBasicOverviewRow(Resources.HtmlReportFolderOwnedByExternalUserCountLabel, gdReportData.FolderCountOwnedExternally.ToString());
                    sw.AddBasicOverviewRow(Resources.HtmlReportFolderSharedToDomainCountLabel, gdReportData.FolderCountSharedExternally.ToString());
                    sw.CloseTable();
                    break;
                case MigrationPlatformExport.Dropbox:
                    // Add DropBox only records.
                    var dbxReportData = analysisData as DropboxReportAnalysisData;
                    sw.AddBasicTitleRow(Resources.HtmlReportDropboxTeamFolderSectionTitle);

                    sw.OpenTable();
                    sw.AddBasicOverviewRow(Resources.HtmlReportTeamFolderCountLabel, dbxReportData.TeamFoldersCount.ToString());
                    sw.AddBasicOverviewRow(Resources.HtmlReportTeamFileCountLabel, dbxReportData.TeamFilesCount.ToString());
                    sw.AddBasicOverviewRow(Resources.HtmlReportTeamDataSizeMbLabel, StringUtil.StrFormatByteSizeCustom(dbxReportData.TeamFilesSize, 2));
                  
                    sw.CloseTable();
                    break;
                case MigrationPlatformExport.SharePoint2013:
                case MigrationPlatformExport.Office365:
                    // A null cast is tolerated here: the admin count shows Constants.ERROR_VALUE
                    // and the library table is skipped.
                    var spReportData = analysisData as SharePointReportAnalysisDatabase;

                    sw.AddBasicTitleRow(Resources.HtmlReportSiteCollectionAdminsTitle);
                    sw.AddBasicTitleRow(Resources.HtmlReportAdminDetailsTitle);

                    sw.OpenTable();
                    // The null-conditional covers the whole chain, so when spReportData is null
                    // the ?? supplies the error value instead of calling ToString.
                    sw.AddBasicOverviewRow(Resources.HtmlReportAdminCountLable, spReportData?.TotalSiteCollectionAdministrators.ToString() ?? Constants.ERROR_VALUE);
                    sw.CloseTable();

                    if (spReportData != null)
                    {
                        sw.AddBasicTitleRow(Resources.HtmlReportSharePointLibraryTypesTitle);

                        sw.OpenTable();
                        sw.AddBasicOverviewRow(Resources.HtmlReportSharePointLibraryCountLabel, spReportData.TotalLibraryCount.ToString());
                        sw.AddBasicOverviewRow(Resources.HtmlReportSharePointLibraryEmptyCountLabel, spReportData.TotalLibraryCountEmpty.ToString());
                        sw.AddBasicOverviewRow(Resources.HtmlReportSharePointLibraryLastModifiedOver12MonthsCountLabel, spReportData.TotalLibraryCountLastModifiedOver12Months.ToString());
                        sw.AddBasicOverviewRow(Resources.HtmlReportSharePointLibraryVersioningEnabledCountLabel, spReportData.TotalLibraryCountVersioningEnabled.ToString());
                        sw.CloseTable();
                    }
                    break;

                // Same layout as the SharePoint2013 and Office365 case, except that the first
                // title is the tenant details title.
                case MigrationPlatformExport.SharePoint2016:
                    var spgReportData = analysisData as SharePointReportAnalysisDatabase;

                    sw.AddBasicTitleRow(Resources.HtmlReportAadTenantDetailsTitle);
                    sw.AddBasicTitleRow(Resources.HtmlReportAdminDetailsTitle);

                    sw.OpenTable();
                    sw.AddBasicOverviewRow(Resources.HtmlReportAdminCountLable, spgReportData?.TotalSiteCollectionAdministrators.ToString() ?? Constants.ERROR_VALUE);
                    sw.CloseTable();

                    if (spgReportData != null)
                    {
                        sw.AddBasicTitleRow(Resources.HtmlReportSharePointLibraryTypesTitle);

                        sw.OpenTable();
                        sw.AddBasicOverviewRow(Resources.HtmlReportSharePointLibraryCountLabel, spgReportData.TotalLibraryCount.ToString());
                        sw.AddBasicOverviewRow(Resources.HtmlReportSharePointLibraryEmptyCountLabel, spgReportData.TotalLibraryCountEmpty.ToString());
                        sw.AddBasicOverviewRow(Resources.HtmlReportSharePointLibraryLastModifiedOver12MonthsCountLabel, spgReportData.TotalLibraryCountLastModifiedOver12Months.ToString());
                        sw.AddBasicOverviewRow(Resources.HtmlReportSharePointLibraryVersioningEnabledCountLabel, spgReportData.TotalLibraryCountVersioningEnabled.ToString());
                        sw.CloseTable();
                    }
                    break;
            }
        }

        /// <summary>
        /// Chooses the row, footer and notes templates from the export platform. Box, FileSystem
        /// and Dropbox share one set, and SharePoint2013 and Office365 share another. Every
        /// recognised platform except the first group uses the additional-fields notes.
        /// </summary>
        private void SetTemplate(MigrationPlatformExport scanType)
        {
            switch (scanType)
            {
                case MigrationPlatformExport.Box:
                case MigrationPlatformExport.FileSystem:
                case MigrationPlatformExport.Dropbox:
                    reportTemplateRow = Resources.HtmlReportOffice365SingleUserDataFormat;
                    reportTemplateFooter = Resources.HtmlReportOffice365FooterFormat;
                    reportTemplateFooterSummary = Resources.HtmlReportOffice365SummaryNotesFormat;
                    break;
                case MigrationPlatformExport.SharePoint2013:
                case MigrationPlatformExport.Office365:
                    reportTemplateRow = Resources.HtmlReportSharePointSingleUserDataRowFormat;
                    reportTemplateFooter = Resources.HtmlReportSharePointFooterFormat;
                    reportTemplateFooterSummary = Resources.HtmlReportSummaryAdditionalFieldsNotesFormat;
                    break;
                case MigrationPlatformExport.SharePoint2016:
                    reportTemplateRow = Resources.HtmlReportOfice365GroupToTeamDriveDataRowFormat;
                    reportTemplateFooter = Resources.HtmlReportOfice365GroupToTeamDriveFooterFormat;
                    reportTemplateFooterSummary = Resources.HtmlReportSummaryAdditionalFieldsNotesFormat;
                    break;
                case MigrationPlatformExport.GoogleAppsMigration:
                    reportTemplateRow = Resources.HtmlReportGoogleSingleUserDataFormat;
                    reportTemplateFooter =Resources.HtmlReportGoogleFooterFormat;
                    reportTemplateFooterSummary = Resources.HtmlReportSummaryAdditionalFieldsNotesFormat;
                    break;

                default:
                    // These empty templates are never used for rows, because WriteHtmlRowAsync
                    // throws for an unrecognised platform before formatting.
                    reportTemplateRow = string.Empty;
                    reportTemplateFooter = string.Empty;
                    reportTemplateFooterSummary = Resources.HtmlReportSummaryAdvancedInformationWarning;
                    break;
            }
        }

        private bool IncludePermissions()
        {
            return Configuration.MigrationType == mireza.Migration.Core.Enums.MigrationType.FileScan;
        }

        #endregion
    }
}
