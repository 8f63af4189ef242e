/*
 * Produces the output files of an environment scan: a detail CSV chosen by report type, a scan
 * error CSV and, for SharePoint or shared drive scans, a shared library membership CSV, then an
 * HTML summary that is given the names of those CSVs. GenerateFileReport captures one timestamp
 * and passes it to every writer, so the file names written in one run share the same suffix.
 * GenerateEmailReport reads mail statistics from the aggregator, writes the CSV mail reports and
 * hands their file names to the HTML mail writer. Exceptions are logged and not rethrown, except
 * for null options passed to GenerateEmailReport.
 */
using mireza.Common;
using mireza.Common.Extensions;
using mireza.Migration.Core.EnvironmentScan.CsvMapping;
using mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using mireza.Migration.Core.EnvironmentScan.Report;
using mireza.Migration.Core.EnvironmentScan.SharePoint;
using mireza.Migration.Core.EnvironmentScan.Statistics.File;
using mireza.Migration.Core.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using CsvHelper;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace mireza.Migration.Core.EnvironmentScan.Statistics
{
    /// <summary>
    /// Each instance is bound to one statistics aggregator and one HTML file writer, which is why
    /// the factory builds a new generator for each scan.
    /// </summary>
    public class EnvironmentScanReportGenerator : IEnvironmentScanReportGenerator
    {
        private static readonly NLog.Logger _log = LogManager.GetLogger(nameof(EnvironmentScanReportGenerator));

        private readonly IHtmlFileReportWriter _htmlFileReportWriter;
        private readonly IHtmlMailReportWriter _htmlMailReportWriter;
        private readonly IEnvironmentStatisticsAggregator _statisticsAggregator;
        private readonly IDbAccessCreator _dbAccessCreator;
        private readonly ICsvMailReportWriter _csvMailReportWriter;
        private readonly Configuration _configuration;

        public EnvironmentScanReportGenerator(Configuration configuration,
                                              IHtmlMailReportWriter htmlMailReportWriter,
                                              IHtmlFileReportWriter htmlFileReportWriter,
                                              IEnvironmentStatisticsAggregator statisticsAggregator,
                                              IDbAccessCreator dbAccessCreator,
                                              ICsvMailReportWriter csvMailReportWriter)
        {
            // Every dependency is required, so a null fails here with ArgumentNullException
            // instead of surfacing later while reports are written.
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _htmlMailReportWriter = htmlMailReportWriter ?? throw new ArgumentNullException(nameof(htmlMailReportWriter));
            _htmlFileReportWriter = htmlFileReportWriter ?? throw new ArgumentNullException(nameof(htmlFileReportWriter));
            _statisticsAggregator = statisticsAggregator ?? throw new ArgumentNullException(nameof(statisticsAggregator));
            _dbAccessCreator = dbAccessCreator ?? throw new ArgumentNullException(nameof(dbAccessCreator));
            _csvMailReportWriter = csvMailReportWriter ?? throw new ArgumentNullException(nameof(csvMailReportWriter));
        }

        public void GenerateFileReport(BaseScanEnvironmentOptions options)
        {
            // Null options are logged and the call returns, so the caller gets no exception here.
            if (options is null)
            {
                _log.Error("Error with BaseScanEnvironmentOptions options object");
                return;
            }

            try
            {
                // This single local time is formatted into every file name of the run, e.g.
                // EnvironmentScan_<stamp>.csv and EnvironmentScan_ScanErrorReport_<stamp>.csv, so
                // the CSVs and the summary match.
                var timestamp = DateTime.Now;
                var fileNames = WriteCsvAttachedReports(options, _configuration, timestamp);
                // print out the shared drive membership report
                if (options.ReportType == EnvironmentScanReportType.SharePointReport || options.ReportType == EnvironmentScanReportType.ShareDriveReport)
                {
                    // The membership CSV is written only for the two SharePoint-backed report
                    // types, and its name is appended after the error and detail report names.
                    var filename = WriteSharedDriveMembershipReportToFile(options, _configuration, timestamp);
                    if (!string.IsNullOrEmpty(filename))
                    {
                        fileNames.Add(filename);
                    }
                }

                // The summary is fetched only after all CSVs are written, and the HTML writer
                // receives bare file names, not full paths.
                var summaryReport = _statisticsAggregator.GetSummaryFileReport();
                _htmlFileReportWriter.WriteFileReportSummary(summaryReport, timestamp, fileNames);
            }
            catch (Exception ex)
            {
                // An exception thrown outside the helpers' own catch blocks lands here, and the
                // HTML summary is then not written.
                _log.Error(ex, $"{nameof(GenerateFileReport)}");
            }
        }

        public void GenerateEmailReport(BaseScanEnvironmentOptions options)
        {
            // Null options throw here, before the try block, unlike GenerateFileReport, which only
            // logs them.
            ThrowIf.Argument.IsNull(options, nameof(options));

            try
            {
                var mailScanResults = _statisticsAggregator.GetMailResultStats();
                // The CSV reports are written first because the file names they return are passed
                // into the HTML mail report.
                var filenames = _csvMailReportWriter.GenerateReports(mailScanResults, options.OutputFolderPath, options.ShowAdditionalInformation);
                _htmlMailReportWriter.GenerateReport(_configuration, options, mailScanResults, filenames);
            }
            catch (Exception ex)
            {
                _log.Error(ex, nameof(GenerateEmailReport));
            }
        }

        /// <summary>
        /// Returns the names of the produced CSVs, the error report first and then the detail
        /// report; a report type with no case below yields at most the error report.
        /// </summary>
        private List<string> WriteCsvAttachedReports(BaseScanEnvironmentOptions options, Configuration configuration, DateTime timestamp)
        {
            var reports = new List<string>();
            var filename = string.Empty;
            // ShareDriveReport and SharePointReport share one unit type and CSV mapping.
            switch (options.ReportType)
            {
                case EnvironmentScanReportType.GoogleDriveReport:
                    filename = WriteCsvFile<GoogleDriveEnvironmentScanUnit, GoogleDriveEnvironmentScanUnitCsvMapping>(configuration, options, timestamp);
                    break;

                case EnvironmentScanReportType.FileSystem:
                    filename = WriteCsvFile<FileSystemEnvironmentScanUnit, FileSystemEnvironmentScanUnitCsvMapping>(configuration, options, timestamp);
                    break;

                case EnvironmentScanReportType.DropBoxReport:
                    filename = WriteCsvFile<DropboxEnvironmentScanUnit, DropboxEnvironmentScanUnitCsvMapping>(configuration, options, timestamp);
                    break;

                case EnvironmentScanReportType.ShareDriveReport:
                case EnvironmentScanReportType.SharePointReport:
                    filename = WriteCsvFile<SharePointOneDriveEnvironmentScanUnit, SharePointOneDriveEnvironmentScanUnitCsvMapping>(configuration, options, timestamp);
                    break;

                case EnvironmentScanReportType.BoxReport:
                    filename = WriteCsvFile<BoxEnvironmentScanUnit, BoxEnvironmentScanUnitCsvMapping>(configuration, options, timestamp);
                    break;

                default:
                    break;
            }

            // add the error reports
            var errorfilename = WriteErrorReportToFile(options, timestamp);
            // An empty name means no error file was produced, so nothing is listed for it.
            if (!string.IsNullOrEmpty(errorfilename))
            {
                reports.Add(errorfilename);
            }

            // An empty name means the detail CSV was skipped or failed.
            if (!string.IsNullOrEmpty(filename))
            {
                reports.Add(filename);
            }

            return reports;
        }

        /// <summary>
        /// T is the scan unit type read by the units manager and R is its CsvHelper mapping; both
        /// need parameterless constructors because they are created with new. Returns the bare
        /// report name when GenerateReport returns true, otherwise an empty string.
        /// </summary>
        private string WriteCsvFile<T, R>(Configuration configuration, BaseScanEnvironmentOptions options, DateTime timestamp) where T : BaseEnvironmentScanUnit, new()
                                                                                                                               where R : BaseEnvironmentScanUnitCsvMapping<T>, new()
        {
            try
            {
                var mgr = new ScanReportUnitsManager<T>(configuration, _dbAccessCreator);
                var reportname = "EnvironmentScan_" + timestamp.FormatAsFolderString() + ".csv";
                var filepath = string.Format("{0}{1}{2}", options.OutputFolderPath, Path.DirectorySeparatorChar, reportname);
                // The ExportUserName of every item to scan is passed as the set of responsible
                // users.
                var responsibleUsers = options.ItemsToScan.Select(x => x.ExportUserName);
                var result = mgr.GenerateReport(filepath, new R(), responsibleUsers);
                // CleanUp runs before the result is checked, but it is skipped if GenerateReport
                // throws.
                mgr.CleanUp();
                if (result)
                {
                    return reportname;
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"WriteCsvFile<{typeof(T).Name},{typeof(R).Name}>");
            }

            return string.Empty;
        }

        private string WriteErrorReportToFile(BaseScanEnvironmentOptions options, DateTime timestamp)
        {
            try
            {
                // ToList enumerates the deferred error sequence once, so Any and Count do not run
                // it again.
                var entities = _statisticsAggregator.GetFileErrorsDeffered().ToList();
                if (entities.Any())
                {
                    _log.Debug($"{nameof(WriteErrorReportToFile)} - Found '{entities.Count}' entities to write to file");
                    var reportname = "EnvironmentScan_ScanErrorReport_" + timestamp.FormatAsFolderString() + ".csv";
                    var filepath = string.Format("{0}{1}{2}", options.OutputFolderPath, Path.DirectorySeparatorChar, reportname);
                    WriteToFile(entities, filepath, new ScanErrorCsvMapping());
                    _log.Debug($"{nameof(WriteErrorReportToFile)} - completed");
                    return reportname;
                }
                // Without errors no file is created and an empty string is returned, so the run
                // lists no error report.
                _log.Debug($"{nameof(WriteErrorReportToFile)} - No Entities to write to file");
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"{nameof(WriteErrorReportToFile)}");
            }

            return string.Empty;
        }

        /// <summary>
        /// Writes the records as CSV in UTF-8 with the invariant culture; a null mapClass leaves
        /// CsvHelper's default mapping in place.
        /// </summary>
        private void WriteToFile<T>(IEnumerable<T> entities, string filepath, CsvHelper.Configuration.ClassMap mapClass)
        {
            try
            {
                _log.Debug($"{nameof(WriteToFile)} - {{0}}", filepath);
                // The nested usings dispose the CSV writer, then the stream writer, then the file
                // stream, which flushes buffered text before the file closes.
                using (var filestream = new FileStream(filepath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                using (var streamWriter = new StreamWriter(filestream, Encoding.UTF8))
                using (var csvWriter = new CsvWriter(streamWriter, CultureInfo.InvariantCulture, false))
                {
                    if (mapClass is object)
                    {
                        csvWriter.Configuration.RegisterClassMap(mapClass);
                    }
                    csvWriter.WriteRecords(entities);
                }
                _log.Debug($"{nameof(WriteToFile)} - done - {{0}}", filepath);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so callers are not told that writing failed.
                _log.Error(ex, $"{nameof(WriteToFile)} - {{0}}", filepath);
            }
        }

        /// <summary>
        /// Loads all SharePointUserLibraryReport rows through a data access object created for the
        /// configuration's application name and writes them to a timestamped CSV in the output
        /// folder.
        /// </summary>
        private string WriteSharedDriveMembershipReportToFile(BaseScanEnvironmentOptions options, Configuration configuration, DateTime timestamp)
        {
            var reportname = "EnvironmentScan_SharedLibraryUserReport_" + timestamp.FormatAsFolderString() + ".csv";
            // Casting null to the dictionary type picks the GetObjects overload that takes a
            // dictionary filter.
            var data = _dbAccessCreator.Create(configuration,
                                              typeof(SharePointUserLibraryReport),
                                              configuration.ApplicationName,
                                              true, false)
                                      .GetObjects<SharePointUserLibraryReport>((Dictionary<string, object>)null, null, false, -1);
            _log.Debug($"{nameof(WriteSharedDriveMembershipReportToFile)} - Preparing to write shared library users to file");
            WriteToFile(data, options.OutputFolderPath + Path.DirectorySeparatorChar + reportname, new SharePointLibraryCsvMapping());
            _log.Debug($"{nameof(WriteSharedDriveMembershipReportToFile)} - writing to file - done");
            return reportname;
        }
    }
}
