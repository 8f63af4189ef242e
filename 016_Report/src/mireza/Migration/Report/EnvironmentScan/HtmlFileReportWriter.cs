/*
 * Builds an HTML environment-scan report for one source platform in two phases. During the scan,
 * each user or site context is formatted into a platform-specific HTML row template and appended
 * to a temporary file in the output folder. At the end, WriteFileReportSummary overwrites the main
 * report with the header, the version and platform block, any extra report lines and the summary
 * totals from WriteSummaryInternal. It then copies in the temporary rows, adds the closing tags
 * and deletes the temporary file. Templates are chosen once in the constructor from the configured
 * export platform, both phases hold one static lock, and write failures are logged, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.Dropbox;
using mireza.Migration.Core.EnvironmentScan.GoogleDrive;
using mireza.Migration.Core.EnvironmentScan.SharePoint;
using NLog;

namespace mireza.Migration.Report.EnvironmentScan
{
    /// <summary>
    /// Holds the per-platform HTML templates and the temporary rows file for one report. Rows must
    /// be added through WriteSingleUserFileReportRow before WriteFileReportSummary runs, because
    /// the summary call reads the rows file and then deletes it.
    /// </summary>
    public class HtmlFileReportWriter : IHtmlFileReportWriter
    {
        /// <summary>
        /// Row template for one scanned user or site. After interpolation it is used as a composite
        /// format string, so the argument order in writeReportRowInfo has to match the placeholder
        /// indices carried by the interpolated constants.
        /// </summary>
        private string _htmlSnippetScanByUser;
        /// <summary>
        /// Block written once, between the summary and the copied rows. It is empty for the
        /// OneDrive, Dropbox and Google Drive branches, so nothing is written there for those
        /// platforms.
        /// </summary>
        private string _htmlSnippetScanByUserPrior;
        /// <summary>
        /// Closing tags appended after the copied rows; they are written only when the temporary
        /// rows file exists.
        /// </summary>
        private string _htmlAfterFileOverView;
        /// <summary>
        /// Default name; it can be replaced through ReportFileName any time before the summary is
        /// written.
        /// </summary>
        private string _reportFileName = Constants.REPORTNAME;
        /// <summary>
        /// Static, so temp-file appends and summary writes from every instance in the process run
        /// one at a time.
        /// </summary>
        private static readonly object _lockObject = new object();
        /// <summary>
        /// Resolved on each call, so a ReportFileName change made before WriteFileReportSummary
        /// takes effect.
        /// </summary>
        private string getFullReportPath()
        {
            return Path.Combine(_outputFolderPath, ReportFileName);
        }

        private readonly string _outputFolderPath;
        private readonly Configuration _config;
        private readonly string _tempUsersFileName;
        private readonly MigrationPlatformExport _analyzePlatform;
        private readonly MigrationPlatformImport _destinationPlatform;

        public string ReportFileName
        {
            get => _reportFileName;
            set => _reportFileName = value;
        }

        private readonly Logger Logger = LogManager.GetLogger("NLogDefaultLoggerFile");
        /// <summary>
        /// Throws NotImplementedException, through setupSnippets, when the configured export
        /// platform has no template. An unsupported platform therefore fails at construction, not
        /// on the first row.
        /// </summary>
        public HtmlFileReportWriter(Configuration configuration, string outputFolderPath)
        {
            _outputFolderPath = outputFolderPath;
            // This file will store data gathered during the user scan.
            // Once done it's content will be written to the main file.
            _tempUsersFileName = Path.Combine(outputFolderPath, string.Format("temp_{0}.html", Guid.NewGuid()));
            _config = configuration;

            // Both platform values are copied into fields once. The template choice and every
            // later platform branch use these copies, not the live configuration.
            _analyzePlatform = _config.MigrationPlatform;
            _destinationPlatform = _config.MigrationPlatformImport;
            setupSnippets();
        }

        private void setupSnippets()
        {
            // Each branch sets all three template fields. The order of cells in a branch fixes the
            // column order that the matching writeReportRowInfo arguments must follow.
            switch (_analyzePlatform)
            {
                case MigrationPlatformExport.Onedrive:
                case MigrationPlatformExport.Onedrivebusiness:
                case MigrationPlatformExport.DropboxBusiness:
                    _htmlSnippetScanByUser = $@"                            
<table class=""datagrid-table"">
    <tbody> 
      <td class=""rowDataPair"">{Constants.DATAGRIDUSERNAME}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDFOLDERPATH}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDFILECOUNT}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDFOLDERCOUNT}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDFILESIZE}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDLIMITED}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDPERMISSIONS}</td>";
                    // These user-drive platforms have no prior block, so the Office 365 footnote
                    // passed later has nowhere to appear.
                    _htmlSnippetScanByUserPrior = string.Empty;

                    _htmlAfterFileOverView = @"                            
    </tbody>
</table>
";
                    break;
                case MigrationPlatformExport.Sharepoint:
                case MigrationPlatformExport.Sharepoint2013:
                case MigrationPlatformExport.Sharepoint2016:
                case MigrationPlatformExport.Sharepoint2019:
                    // The header spans 13 columns when the destination is Office 365 and 9
                    // otherwise. The ten row cells that follow are the same in both cases.
                    _htmlSnippetScanByUser = $@"                            
<table class=""datagrid-table"">
    <tbody> 
      <tr>
       <th class=""rowDataPair"" colspan=""{(_destinationPlatform == MigrationPlatformImport.Office365 ? "13" : "9")}"">{Constants.SITEDETAILSHEADER}</th>
      </tr>
      <tr>  
      <td class=""rowDataPair"">{Constants.DATAGRIDSITETITLE}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDSITEURL}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDFILECOUNT}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDFOLDERCOUNT}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDFILESIZE}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDLIMITED}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDPERMISSIONS}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDLIBRARYCOUNT}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDCHECKEDOUTCOUNT}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDSITEADMINCOUNT}</td>";
                    // Written once, before the rows. WriteFileReportSummary passes it to
                    // TextWriter.Write as a format string, with the Office 365 footnote as its
                    // only argument.
                    _htmlSnippetScanByUserPrior = $@"
                            <tr>
                                <th class=""rowDataPair"" colspan=""3"">{Constants.SITEDETAILSHEADERPRIOR}</th>
                            </tr>
                            <tr>
                                <td class=""rowDataPair"">{Constants.DATAGRIDSITESHAREDWITHEXTERNALUSERS}</td>
                                <td class=""rowDataPair"">{Constants.DATAGRIDSITESHAREDWITHUSERNAMED}</td>
                                <td class=""rowDataPair"">{Constants.DATAGRIDSITESHAREDWITHEVERYONE}</td>
                            </tr>";

                    _htmlAfterFileOverView = @"                            
    </tbody>
</table>
";
                    break;
                case MigrationPlatformExport.SharepointOnline:
                    // Same cells as on-premises SharePoint plus an external share column. The
                    // header colspan is fixed at 11 whatever the destination.
                    _htmlSnippetScanByUser = $@"                            
<table class=""datagrid-table"">
    <tbody> 
      <tr>
       <th class=""rowDataPair"" colspan=""11"">{Constants.SITEDETAILSHEADER}</th>
      </tr>
      <tr>  
      <td class=""rowDataPair"">{Constants.DATAGRIDSITETITLE}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDSITEURL}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDFILECOUNT}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDFOLDERCOUNT}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDFILESIZE}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDLIMITED}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDPERMISSIONS}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDLIBRARYCOUNT}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDCHECKEDOUTCOUNT}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDEXTERNALSHARECOUNT}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDSITEADMINCOUNT}</td>";
                    _htmlSnippetScanByUserPrior = $@"
                            <tr>
                                <th class=""rowDataPair"" colspan=""3"">{Constants.SITEDETAILSHEADERPRIOR}</th>
                            </tr>
                            <tr>
                                <td class=""rowDataPair"">{Constants.DATAGRIDSITESHAREDWITHEXTERNALUSERS}</td>
                                <td class=""rowDataPair"">{Constants.DATAGRIDSITESHAREDWITHUSERNAMED}</td>
                                <td class=""rowDataPair"">{Constants.DATAGRIDSITESHAREDWITHEVERYONE}</td>
                            </tr>";

                    _htmlAfterFileOverView = @"                            
    </tbody>
</table>
";
                    break;
                case MigrationPlatformExport.GoogleDrive:
                    // User-drive layout like OneDrive, with two extra columns for externally
                    // shared and externally owned items.
                    _htmlSnippetScanByUser = $@"                            
<table class=""datagrid-table"">
    <tbody> 
      <td class=""rowDataPair"">{Constants.DATAGRIDUSERNAME}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDFOLDERPATH}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDFILECOUNT}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDFOLDERCOUNT}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDFILESIZE}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDLIMITED}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDPERMISSIONS}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDEXTERNALSHARECOUNT}</td>
      <td class=""rowDataPair"">{Constants.DATAGRIDEXTERNALOWNEDCOUNT}</td>";
                    _htmlSnippetScanByUserPrior = string.Empty;
                    _htmlAfterFileOverView = @"                            
    </tbody>
</table>
";
                    break;
                default:
                    // Reached by any export platform not listed above; it aborts the constructor.
                    throw new NotImplementedException("Dev OneByOne: setupSnippets");
            }
        }

        /// <summary>
        /// Appends one formatted row to the temporary file. The file is opened in append mode on
        /// every call and created on the first, so rows build up in call order. Blocking on the
        /// async write inside the lock keeps rows from different threads from interleaving. Any
        /// failure, including a context of the wrong type, is logged and the row is dropped without
        /// the caller being told.
        /// </summary>
        public void WriteSingleUserFileReportRow(ScanProcessUserContextBase userContext)
        {
            try
            {
                lock (_lockObject)
                {
                    Logger.Debug("WriteSingleUserFileReportRow");
                    using (var sw = new StreamWriter(_tempUsersFileName, true))
                    {
                        // Wait() turns a failed write into an AggregateException, which the catch
                        // below logs.
                        writeReportRowInfo(userContext, sw).Wait();
                    }
                    Logger.Debug("WriteSingleUserFileReportRow... Finished");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "There was an issue writing report data:");
            }
        }

        /// <summary>
        /// Formats one context with the current template and writes it without a trailing newline.
        /// </summary>
        private async Task writeReportRowInfo(ScanProcessUserContextBase userContext, StreamWriter sw)
        {
            string reportRow;
            var exportName = string.Empty;

            // The name is HTML-encoded so that characters such as < or & in it cannot break the
            // markup.
            exportName = WebUtility.HtmlEncode(userContext.ExportName);
            // Example: with an Office 365 destination and the context's limit flag set, an export
            // name "sales" becomes "sales (***)". With any other destination the name stays
            // unmarked.
            if (_destinationPlatform == MigrationPlatformImport.Office365 && userContext.IsOffice365LimitMet)
            {
                exportName = $"{WebUtility.HtmlEncode(userContext.ExportName)} (***)";
            }

            switch (_analyzePlatform)
            {
                case MigrationPlatformExport.Onedrive:
                case MigrationPlatformExport.Onedrivebusiness:
                case MigrationPlatformExport.DropboxBusiness:
                    reportRow = string.Format(_htmlSnippetScanByUser,
                        exportName,
                        WebUtility.HtmlEncode(userContext.RootFolder),
                        userContext.UserFilesCount,
                        userContext.UserFoldersCount,
                        StringUtil.StrFormatByteSizeCustom(userContext.TotalFileSize, 2),
                        userContext.TotalSkippedFilesCount,
                        userContext.TotalPermissionCount
                    );
                    break;
                case MigrationPlatformExport.Sharepoint:
                case MigrationPlatformExport.Sharepoint2013:
                case MigrationPlatformExport.Sharepoint2016:
                case MigrationPlatformExport.Sharepoint2019:
                    // The as cast gives null for a context of another type, and the first property
                    // access then throws into the caller's catch. For team sites the encoded site
                    // title replaces the export name, so those rows never carry the (***) marker.
                    var userContextSP = userContext as SharePointScanProcessUserContext;

                    // Ten arguments, in the order of the ten cells in the on-premises SharePoint
                    // template.
                    reportRow = string.Format(_htmlSnippetScanByUser,
                        userContextSP.IsTeamSite ? WebUtility.HtmlEncode(userContextSP.SiteTitle) : exportName,
                        WebUtility.HtmlEncode(userContext.RootFolder),
                        userContext.UserFilesCount,
                        userContext.UserFoldersCount,
                        StringUtil.StrFormatByteSizeCustom(userContext.TotalFileSize, 2),
                        userContext.TotalSkippedFilesCount,
                        userContext.TotalPermissionCount,
                        userContextSP.TotalUserLibraries,
                        userContextSP.TotalUserCheckedOutFiles,
                        userContextSP.TotalSiteCollectionAdministrators
                    );
                    break;
                case MigrationPlatformExport.SharepointOnline:
                    var userContextSPO = userContext as SharePointScanProcessUserContext;

                    // Eleven arguments. The external permission count sits between checked-out
                    // files and site admins, matching the Online template.
                    reportRow = string.Format(_htmlSnippetScanByUser,
                        userContextSPO.IsTeamSite ? WebUtility.HtmlEncode(userContextSPO.SiteTitle) : exportName,
                        WebUtility.HtmlEncode(userContext.RootFolder),
                        userContext.UserFilesCount,
                        userContext.UserFoldersCount,
                        StringUtil.StrFormatByteSizeCustom(userContext.TotalFileSize, 2),
                        userContext.TotalSkippedFilesCount,
                        userContext.TotalPermissionCount,
                        userContextSPO.TotalUserLibraries,
                        userContextSPO.TotalUserCheckedOutFiles,
                        userContextSPO.TotalUserExternalPermissionCount,
                        userContextSPO.TotalSiteCollectionAdministrators
                    );
                    break;
                case MigrationPlatformExport.GoogleDrive:
                    // A context that is not a Google Drive context gives null here, and the
                    // property reads below throw into the caller's catch.
                    var userContextGDD = userContext as GoogleDriveScanProcessUserContext;
                    reportRow = string.Format(_htmlSnippetScanByUser,
                        exportName,
                        WebUtility.HtmlEncode(userContext.RootFolder),
                        userContext.UserFilesCount,
                        userContext.UserFoldersCount,
                        StringUtil.StrFormatByteSizeCustom(userContext.TotalFileSize, 2),
                        userContext.TotalSkippedFilesCount,
                        userContext.TotalPermissionCount,
                        userContextGDD.SharedExternally,
                        userContextGDD.OwnedExternally
                    );
                    break;
                default:
                    throw new NotImplementedException("Dev OneByOne: writeReportRowInfo");
            }

            // The formatted row is written as is, so the temporary file holds the rows back to
            // back.
            await sw.WriteAsync(reportRow);
        }

        /// <summary>
        /// Writes the summary tables into a writer that is already open; WriteFileReportSummary
        /// calls it inside its content block and lock. The order is: overview table, a blank title
        /// row as spacer, the totals table, then a platform-specific section.
        /// </summary>
        public void WriteSummaryInternal(FileReportDataBase analysisData, StreamWriter sw)
        {
            HtmlExtensions.AddBasicTitleRow(sw, Constants.DATATITLESUMMARYOVERVIEW);
            HtmlExtensions.OpenTable(sw);
            // Scan dates appear only when both ends are set; a range with only one end is left out
            // entirely.
            if (analysisData.From.HasValue && analysisData.To.HasValue)
            {
                HtmlExtensions.AddBasicOverviewRow(sw, Constants.DATATITLESCANFROM, analysisData.From.Value.ToString(Constants.DATEFORMATSTRING));
                HtmlExtensions.AddBasicOverviewRow(sw, Constants.DATATITLESCANTO, analysisData.To.Value.ToString(Constants.DATEFORMATSTRING));
            }
            HtmlExtensions.AddBasicOverviewRow(sw, Constants.DATATITLEUNIQUEFILECOUNT, analysisData.UniqueFileCount.ToString());
            HtmlExtensions.AddBasicOverviewRow(sw, Constants.DATATITLEUNIQUEFOLDERCOUNT, analysisData.UniqueFolderCount.ToString());
            // Byte totals go through the same StringUtil.StrFormatByteSizeCustom call with 2 as
            // the per-row sizes, so summary and rows read alike.
            HtmlExtensions.AddBasicOverviewRow(sw, Constants.DATATITLEUNIQUETOTALFILESIZE, StringUtil.StrFormatByteSizeCustom(analysisData.UniqueFileSize, 2));
            HtmlExtensions.AddBasicOverviewRow(sw, Constants.DATATITLESUMMARYSKIPPEDCOUNT, analysisData.TotalSkippedFilesCount.ToString());
            HtmlExtensions.AddBasicOverviewRow(sw, Constants.DATATITLESUMMARYLIMITCOUNT, analysisData.LimitationCount.ToString());
            HtmlExtensions.AddBasicOverviewRow(sw, Constants.DATATITLESUMMARYERRORCOUNT, analysisData.ErrorCount.ToString());

            HtmlExtensions.CloseTable(sw);

            // Space
            HtmlExtensions.AddBasicTitleRow(sw, string.Empty);
            HtmlExtensions.OpenTable(sw);

            // Second Block for everyone. 
            HtmlExtensions.AddBasicOverviewRow(sw, Constants.DATATITLETOTALFILESIZE, StringUtil.StrFormatByteSizeCustom(analysisData.TotalFileSize, 2));
            HtmlExtensions.AddBasicOverviewRow(sw, Constants.DATATITLETOTALFILECOUNT, analysisData.TotalFileCount.ToString());
            HtmlExtensions.AddBasicOverviewRow(sw, Constants.DATATITLETOTALFOLDERCOUNT, analysisData.TotalFolderCount.ToString());
            HtmlExtensions.AddBasicOverviewRow(sw, Constants.DATATITLETOTALPERMISSIONCOUNT, analysisData.TotalPermissionCount.ToString());

            // Platform Specific
            if (_analyzePlatform == MigrationPlatformExport.DropboxBusiness
            || _analyzePlatform == MigrationPlatformExport.Onedrivebusiness
            || _analyzePlatform == MigrationPlatformExport.GoogleDrive
            || _analyzePlatform == MigrationPlatformExport.SharepointOnline)
            {
                HtmlExtensions.AddBasicOverviewRow(sw, Constants.DATATITLETOTALEXTERNALPERMISSIONCOUNT, analysisData.TotalExternalPermissionCount.ToString());
            }
            HtmlExtensions.CloseTable(sw);

            switch (_analyzePlatform)
            {
                case MigrationPlatformExport.GoogleDrive:
                    // Unlike the SharePoint branch, a null cast result is not checked here, so
                    // data of another type throws and the caller's catch logs it.
                    var datagdd = analysisData as GoogleDriveReportAnalysisData;
                    HtmlExtensions.AddBasicTitleRow(sw, Constants.DATATITLESUMMARYADDITIONALINFO);
                    HtmlExtensions.OpenTable(sw);
                    HtmlExtensions.AddBasicOverviewRow(sw, Constants.DATATITLEUSERFILESTHATAREEXTERNALLYOWNED, datagdd.FileCountOwnedExternally.ToString());
                    HtmlExtensions.AddBasicOverviewRow(sw, Constants.DATATITLEUSERFILESTHATAREEXTERNALLYVIEWABLE, datagdd.FileCountSharedExternally.ToString());
                    HtmlExtensions.AddBasicOverviewRow(sw, Constants.DATATITLEUSERFOLDERSTHATAREEXTERNALLYOWNED, datagdd.FolderCountOwnedExternally.ToString());
                    HtmlExtensions.AddBasicOverviewRow(sw, Constants.DATATITLEUSERFOLDERSTHATAREEXTERNALLYVIEWABLE, datagdd.FolderCountSharedExternally.ToString());
                    HtmlExtensions.CloseTable(sw);
                    break;
                case MigrationPlatformExport.DropboxBusiness:
                    // A null cast result is not checked here either; the team rows need Dropbox
                    // analysis data.
                    var datadbb = analysisData as DropboxReportAnalysisData;

                    HtmlExtensions.AddBasicTitleRow(sw, Constants.AT_SUMMARY_OVERVIEW_TEAM_TITLE);
                    HtmlExtensions.OpenTable(sw);
                    HtmlExtensions.AddBasicOverviewRow(sw, Constants.AT_SUMMARY_OVERVIEW_TEAM_FOLDERS, datadbb.TeamFoldersCount.ToString());
                    HtmlExtensions.AddBasicOverviewRow(sw, Constants.AT_SUMMARY_OVERVIEW_TEAM_FILES, datadbb.TeamFilesCount.ToString());
                    HtmlExtensions.AddBasicOverviewRow(sw, Constants.AT_SUMMARY_OVERVIEW_TEAM_FILE_SIZE, StringUtil.StrFormatByteSizeCustom(datadbb.TeamFilesSize, 2));

                    HtmlExtensions.CloseTable(sw);



                    break;
                case MigrationPlatformExport.Sharepoint:
                case MigrationPlatformExport.Sharepoint2013:
                case MigrationPlatformExport.Sharepoint2016:
                case MigrationPlatformExport.Sharepoint2019:
                case MigrationPlatformExport.SharepointOnline:
                    // A null cast result is handled here: the admin count shows the not-applicable
                    // text and the library block is skipped.
                    var datasp = analysisData as SharePointReportAnalysisDatabase;

                    // SharePoint Online and the on-premises versions share this section and differ
                    // only in its header text.
                    HtmlExtensions.AddBasicTitleRow(sw, _analyzePlatform == MigrationPlatformExport.SharepointOnline ? Constants.SP_ONLINE_SUMMARY_OVERVIEW_HEADER : Constants.SP_SUMMARY_OVERVIEW_HEADER);
                    HtmlExtensions.AddBasicTitleRow(sw, Constants.SP_SUMMARY_OVERVIEW_SITE_SITETYPE);
                    HtmlExtensions.OpenTable(sw);
                    HtmlExtensions.AddBasicOverviewRow(sw, Constants.DATATITLETOTALSITECOLLECTIONADMINCOUNT, datasp == null ? Constants.NOTAPPLICABLE : datasp.TotalSiteCollectionAdministrators.ToString());
                    HtmlExtensions.CloseTable(sw);

                    if (datasp != null)
                    {
                        HtmlExtensions.AddBasicTitleRow(sw, Constants.SP_SUMMARY_OVERVIEW_LIBRARIES);
                        HtmlExtensions.OpenTable(sw);
                        HtmlExtensions.AddBasicOverviewRow(sw, Constants.DATATITLETOTALLIBRARYCOUNT, datasp.TotalLibraryCount.ToString());

                        HtmlExtensions.AddBasicOverviewRow(sw, Constants.DATATITLETOTALLIBRARYCOUNTEMPTY, datasp.TotalLibraryCountEmpty.ToString());
                        HtmlExtensions.AddBasicOverviewRow(sw, Constants.DATATITLETOTALLIBRARYCOUNTLASTMODIFIED12Months, datasp.TotalLibraryCountLastModifiedOver12Months.ToString());
                        HtmlExtensions.AddBasicOverviewRow(sw, Constants.DATATITLETOTALLIBRARYCOUNTVERSIONING, datasp.TotalLibraryCountVersioningEnabled.ToString());
                        HtmlExtensions.CloseTable(sw);
                    }

                    break;
                // Personal OneDrive, OneDrive for Business and any other platform add no extra
                // section.
                case MigrationPlatformExport.Onedrive:
                case MigrationPlatformExport.Onedrivebusiness:
                default:
                    break;
            }

        }

        /// <summary>
        /// Writes the complete report file and merges in the rows collected by
        /// WriteSingleUserFileReportRow. The writer opens without append, so any earlier report
        /// with the same name is overwritten. Call it after all rows are written: rows added later
        /// go into a new temporary file that is read only if this method runs again.
        /// </summary>
        public void WriteFileReportSummary(FileReportDataBase analysisData, DateTime datetime, List<string> reports)
        {
            try
            {
                lock (_lockObject)
                {
                    Logger.Debug("WriteFileReportSummary");
                    using (var sw = new StreamWriter(getFullReportPath()))
                    {
                        // Write out the Front Matter into the file.
                        HtmlExtensions.AddHtmlHeader(sw);
                        // The report header gets the configured image path, the export domain and
                        // the passed-in time, formatted with the shared date format string.
                        HtmlExtensions.AddFullReportHeader(sw, Constants.TITLEREPORTHEADER, _config.CustomImagePath, _config.ExportDomain, datetime.ToString(Constants.DATEFORMATSTRING));
                        HtmlExtensions.OpenContentBlock(sw, Constants.OVERVIEWTITLE, string.Empty);
                        sw.WriteLine(@"<table class=""gweTable"" width=""100%"">");
                        sw.WriteLine($"<tr><td class=\"gweTable-content-key\">{Constants.GWEVERSIONTILE}:<span class=\"gweTable-content-value\">{VersionHelper.GetAppVersionString()}</span></td></tr>");
                        sw.WriteLine($"<tr><td class=\"gweTable-content-key\">{Constants.GWEANALYZEDPLATFORM}:<span class=\"gweTable-content-value\">{_config.MigrationPlatform.GetDescription()}</span></td></tr>");
                        sw.WriteLine(@"</table>");
                        sw.WriteLine(@"<table class=""datagrid-table"">");

                        // Extra report lines are sorted with the default string comparison and
                        // written as raw HTML, without encoding. A null or empty list writes only
                        // the table tags.
                        if (reports != null && reports.Count > 0)
                        {
                            sw.WriteLine(@"<tbody>");
                            reports.OrderBy(x => x).ToList().ForEach(e => sw.WriteLine($"<tr><td>{e}</td></tr>"));
                        }
                        sw.WriteLine(@"</table>");

                        // The summary tables go inside this content block, which is closed right
                        // after them.
                        HtmlExtensions.OpenContentBlock(sw, Constants.REPORTDATE, Constants.REPORTDATE);
                        WriteSummaryInternal(analysisData, sw);
                        HtmlExtensions.CloseContentBlock(sw);


                        // The footnote is filled in only when the destination is Office 365 and
                        // the aggregated data has hit the limit; otherwise the format argument is
                        // empty. With an empty prior block, as on OneDrive, Dropbox or Google
                        // Drive, Write outputs nothing and the footnote is lost.
                        string office365Footnote = string.Empty;
                        if (_destinationPlatform == MigrationPlatformImport.Office365 && analysisData.IsOffice365LimitMet)
                        {
                            office365Footnote = Constants.OTHEROFFICE365LIMIT;
                        }

                        // Write out the rest of the Front Matter
                        sw.Write(_htmlSnippetScanByUserPrior, office365Footnote);

                        // The file is absent when no row was ever written. In that case neither
                        // rows nor closing tags are added, and only a debug message records it.
                        if (File.Exists(_tempUsersFileName))
                        {
                            using (StreamReader sr = new StreamReader(_tempUsersFileName))
                            {
                                String line;
                                // Lines are written without their line breaks, so the copied rows
                                // run together as one stream of markup.
                                while ((line = sr.ReadLine()) != null)
                                {
                                    sw.Write(line);
                                }
                            }

                            // Write out the End of file.
                            sw.Write(_htmlAfterFileOverView);

                            // Remove the temp file
                            File.Delete(_tempUsersFileName);
                            // The temporary file is deleted only after its contents and the
                            // closing tags have been written.
                            Logger.Debug("WriteFileReportSummary... Finished");
                        }
                        else
                        {
                            Logger.Debug("WriteFileReportSummary... Issue file {tempUserFileName} Not Exists", _tempUsersFileName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as an unwritable output folder, is logged and swallowed, so
                // the report on disk may be partial or missing.
                Logger.Error(ex, "There was an issue writing report Summary data:");
            }
        }
    }
}
