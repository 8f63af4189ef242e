/*
 * Base for environment scans that collect per-unit results, counters and errors, then turn them
 * into CSV files and an HTML summary. Derived scanners set parallelism with SetupParallelOptions,
 * check items through ValidateReportItem, store units with SaveUnitReport, update the shared
 * counters and sets, and raise ItemScanCompletedEvent for each finished item. GenerateReports then
 * writes an errors CSV when errors exist and a units CSV from the stored units. It passes the
 * counter snapshot and the produced file names to the HTML writer. The units manager is cleaned up
 * at construction and again after the units report is built.
 */
using MelveVia.Grpc.Common.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.CsvMapping;
using mireza.Migration.Core.EnvironmentScan.Validation;
using CsvHelper;
using CsvHelper.Configuration;
using NLog;
using PoweredBy.Common.Extensions;
using Configuration = mireza.Migration.Core.Configuration;

namespace mireza.Migration.Report.EnvironmentScan
{
    /// <summary>
    /// R must be a CSV mapping for T with a parameterless constructor, because GenerateUnitsReport
    /// creates a fresh R for each units report.
    /// </summary>
    public abstract class EnvironmentScanner<T, R> : IDisposable
        where T : BaseEnvironmentScanUnit, new()
        where R : BaseEnvironmentScanUnitCsvMapping<T>, new()
    {
        private readonly Logger _logger = LogManager.GetLogger("mireza.Migration.Report.EnvironmentScan.EnvironmentScanner");
        /// <summary>
        /// Backing delegate for ItemScanCompletedEvent, changed only by the lock-free accessors
        /// below and passed by ref to the raise helper.
        /// </summary>
        private EventHandler<ItemScanCompletedEventArgs> _itemScanCompleted;
        private readonly object _itemScanCompletedLock = new object();

        #region Protected Members

        protected Configuration _configuration;
        protected List<IScanItemValidator> _exchangeScanItemValidators;
        protected List<IScanItemValidator> _globalScanItemValidators;
        protected IHtmlFileReportWriter _htmlReportWriter;

        /// <summary>
        /// Defaults to 50 parallel bodies unless SetupParallelOptions is given a value from 1 to
        /// 250.
        /// </summary>
        protected ParallelOptions _scanParallelOptions = new ParallelOptions { MaxDegreeOfParallelism = 50 };
        protected List<ScanError> _errors;
        protected string _outputFolder;

        protected readonly object _totalFileSizeLock = new object();
        protected readonly object _uniqueFileSizeLock = new object();
        protected readonly object _permissionCountLock = new object();
        protected readonly object _permissionCountLockDetail = new object();
        private readonly object _errorLockDetail = new object();
        protected readonly object _permissionExternalCountLock = new object();

        /// <summary>
        /// Running totals read by GetScanEnvironmentFileReport; _limitationCount is raised with
        /// Interlocked in SaveUnitReport.
        /// </summary>
        protected long _uniqueFileCount = 0;
        protected long _uniqueFolderCount = 0;
        protected long _totalFileCount = 0;
        protected long _totalFolderCount = 0;
        protected long _totalPermissionCount = 0;
        protected long _totalUniqueFileSize = 0;
        protected long _totalFileSize = 0;
        protected long _totalSkippedFilesCount = 0;
        protected long _limitationCount = 0;
        protected long _totalExternalPermissionCount = 0;
        /// <summary>
        /// Null means undecided; InitOffice365LimitFlag only ever sets it to true, and the report
        /// reads null as false.
        /// </summary>
        protected bool? _isOffice365ItemLimitMet = null;

        private readonly IScanReportUnitsManager _scanReportUnitsManager;

        protected CancellationToken _cancellationToken;

        /// <summary>
        /// Thread-safe sets that collapse repeated paths; the directory set's Count becomes
        /// UniqueFolderCount in the report.
        /// </summary>
        protected readonly ConcurrentHashSet<string> _totalUniqueDirectories = new ConcurrentHashSet<string>();
        protected readonly ConcurrentHashSet<string> _totalUniqueFiles = new ConcurrentHashSet<string>();

        protected BaseScanEnvironmentOptions Options;

        #endregion

        #region Public

        protected EnvironmentScanner(Configuration configuration, IHtmlFileReportWriter htmlReportWriter)
        {
            _configuration = configuration ?? throw new ArgumentNullException("configuration can't be null");
            _htmlReportWriter = htmlReportWriter;
            _exchangeScanItemValidators = new List<IScanItemValidator>();
            _globalScanItemValidators = new List<IScanItemValidator>();
            _errors = new List<ScanError>();
            _scanReportUnitsManager = new ScanReportUnitsManager<T>(_configuration);
            // Cleanup runs before any unit can be saved through this scanner.
            _scanReportUnitsManager.Cleanup();
            _cancellationToken = CancellationToken.None;

            // InitValidators is virtual and runs here, so a derived override executes before the
            // derived constructor body and cannot rely on fields that body assigns.
            InitValidators();
        }

        public event EventHandler<ItemScanCompletedEventArgs> ItemScanCompletedEvent
        {
            add
            {
                // Lock-free add: combine with a snapshot, publish only if the field still equals
                // that snapshot, otherwise retry with the value another thread stored.
                System.EventHandler<ItemScanCompletedEventArgs> current = _itemScanCompleted;
                System.EventHandler<ItemScanCompletedEventArgs> snapshot;
                do
                {
                    snapshot = current;
                    System.EventHandler<ItemScanCompletedEventArgs> combined = (System.EventHandler<ItemScanCompletedEventArgs>)System.Delegate.Combine(snapshot, value);
                    current = System.Threading.Interlocked.CompareExchange(ref _itemScanCompleted, combined, snapshot);
                }
                while ((object)current != snapshot);
            }
            remove
            {
                // Same compare-and-swap retry as add, using Delegate.Remove so a concurrent add or
                // remove is never lost.
                System.EventHandler<ItemScanCompletedEventArgs> current = _itemScanCompleted;
                System.EventHandler<ItemScanCompletedEventArgs> snapshot;
                do
                {
                    snapshot = current;
                    System.EventHandler<ItemScanCompletedEventArgs> remaining = (System.EventHandler<ItemScanCompletedEventArgs>)System.Delegate.Remove(snapshot, value);
                    current = System.Threading.Interlocked.CompareExchange(ref _itemScanCompleted, remaining, snapshot);
                }
                while ((object)current != snapshot);
            }
        }

        private bool _showHtmlPage = false;
        public bool ShowHtmlPage { get => _showHtmlPage; set => _showHtmlPage = value; }

        protected void SetupParallelOptions(int maxDegreeOfParallelism, CancellationToken cancellationToken)
        {
            // Values outside 1..250 keep the current degree (50 by default), yet the cancellation
            // token below is applied in every case.
            if (maxDegreeOfParallelism >= 1 && maxDegreeOfParallelism <= 250)
            {
                _scanParallelOptions.MaxDegreeOfParallelism = maxDegreeOfParallelism;

                _logger.Debug($"Set Parallel execution options: DegreeOfParallelism = {maxDegreeOfParallelism}");
            }
            _scanParallelOptions.CancellationToken = cancellationToken;
        }

        /// <summary>
        /// Disposes the unique path sets and empties the error list, so counts and the report are
        /// meaningless after this call.
        /// </summary>
        public virtual void Dispose()
        {
            _totalUniqueDirectories.Dispose();
            _totalUniqueFiles.Dispose();

            if (_errors != null)
            {
                _errors.Clear();
            }
        }

        /// <summary>
        /// Add error to global storage
        /// </summary>
        protected void AddError(ScanError error)
        {
            // _errors is a plain List, so the lock keeps concurrent parallel-scan bodies from
            // corrupting it.
            lock (_errorLockDetail)
            {
                _errors.Add(error);
            }
        }

        protected virtual bool IsExchangeDestination() => _configuration.IsExchangeWsImport();

        protected virtual void InitValidators()
        {
            if (IsExchangeDestination())
            {
                _exchangeScanItemValidators.Add(new CommonExchangeScanItemValidator());
                _exchangeScanItemValidators.Add(new PathScanItemValidator(_configuration));
            }
        }

        /// <summary>
        /// Gathers limitations from the Exchange validators only for an Exchange destination, then
        /// from every global validator. With no validators the result has an empty Limitations
        /// list.
        /// </summary>
        protected virtual ScanItemValidationResult ValidateReportItem(ReportItemBase item)
        {
            var result = new ScanItemValidationResult();
            if (IsExchangeDestination())
            {
                _exchangeScanItemValidators.ForEach(validator => result.Limitations.AddRange(validator.Validate(item)));
            }

            _globalScanItemValidators.ForEach(validator => result.Limitations.AddRange(validator.Validate(item)));

            return result;
        }

        /// <param name="data">collection of unit to save to cvs file</param>
        protected void WriteCsv<A>(IEnumerable<A> data, string fileName, ClassMap mapping = null)
        {
            try
            {
                _logger.Debug("Trying to save report data to CVS file {0}", fileName);
                // The nested usings dispose the CsvWriter and StreamWriter first, flushing
                // buffered rows before the file stream closes.
                using (FileStream fileStream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    using (CsvWriter csvFile = new CsvWriter(new StreamWriter(fileStream, Encoding.UTF8)))
                    {
                        if (mapping != null)
                        {
                            csvFile.Configuration.RegisterClassMap(mapping);
                        }
                        csvFile.WriteRecords(data);
                    }
                }
                _logger.Debug("Data saved to CVS file {0}", fileName);
            }
            catch (Exception exc)
            {
                // Failures are logged and swallowed, so callers get no signal that the file was
                // not written; the message names T even when A differs.
                _logger.Error(exc, $"Error write report '{typeof(T)}' file '{fileName}'");
            }
        }

        protected void ShowHtmlReport(string htmlFileName)
        {
            try
            {
                // Starting a file name opens it with its associated program; any failure, such as
                // no handler, is ignored.
                Process.Start(htmlFileName);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        #endregion Public

        #region Report Generation

        /// <summary>
        /// Create a CSV file of all errors.
        /// </summary>
        /// <returns>return file name of generated file</returns>
        protected virtual string GenerateErrorsReport(DateTime generateReportDate)
        {
            try
            {
                // Returns the empty string when there are no errors or an exception occurs, which
                // GenerateCommonReports filters out.
                if (CollectionChecks.DoesHaveAnyItems(_errors))
                {
                    _logger.Debug("Errors - start generate errors file");

                    // The bare file name is what gets returned; the full path joins it with
                    // _outputFolder through the path template.
                    var fileName = string.Format(Resources.RScan.NameTemplateScanEnrironmentErrorsFile, ConvertDateTimeToString(generateReportDate));
                    var filePath = string.Format(Resources.RScan.TemplateScanResultFileName, _outputFolder, fileName);
                    // WriteCsv catches its own exceptions, so the file name is still returned if
                    // writing failed.
                    WriteCsv(_errors, filePath, new ScanErrorCsvMapping());

                    _logger.Debug("Errors - done");

                    return fileName;
                }
                else
                {
                    _logger.Debug("Errors - nothing to generate");
                }
            }
            catch (Exception exc)
            {
                _logger.Error(exc, Resources.RScan.ErrorMessageScanEnvironmentError);
            }
            return string.Empty;
        }


        /// <summary>
        /// Errors report comes first in the list, then the units report; empty names are dropped.
        /// </summary>
        protected List<string> GenerateCommonReports(DateTime generateReportDate)
        {
            var reports = new List<string>();
            var errorReport = GenerateErrorsReport(generateReportDate);
            var unitsReport = GenerateUnitsReport(generateReportDate);

            if (!string.IsNullOrEmpty(errorReport))
            {
                reports.Add(errorReport);
            }

            if (!string.IsNullOrEmpty(unitsReport))
            {
                reports.Add(unitsReport);
            }

            return reports;
        }

        /// <summary>
        /// Generate scan unit report file from saved data
        /// </summary>
        protected string GenerateUnitsReport(DateTime generateReportDate)
        {
            try
            {
                var fileName = string.Format(Resources.RScan.NameTemplateScanEnrironmentResultFile,
                    ConvertDateTimeToString(generateReportDate));
                var filePath = string.Format(Resources.RScan.TemplateScanResultFileName, _outputFolder, fileName);
                // `as ClassMap` gives null if R is not a ClassMap; the result flag decides whether
                // the name is returned.
                bool res = _scanReportUnitsManager.GenerateReport(filePath, new R() as ClassMap);
                // Cleanup follows generation regardless of res, but is skipped if GenerateReport
                // throws.
                _scanReportUnitsManager.Cleanup();

                if (res)
                {
                    return fileName;
                }
            }
            catch (Exception exc)
            {
                _logger.Error(exc, Resources.RScan.ErrorGenerateScanEnvironmentResult);
            }
            return string.Empty;
        }

        #endregion Report Generation

        #region Protected

        protected void ItemScanCompletedFire(
            ItemToScan item
            )
        {
            // Raises through the backing field by ref, carrying the item key and export user name.
            EventsExtensions.Raise(new ItemScanCompletedEventArgs
            {
                ItemKey = item.ItemKey,
                Name = item.ExportUserName
            }, this, ref _itemScanCompleted);
        }

        protected void InitOffice365LimitFlag(bool isLimitMetForUser)
        {
            // Only acts while the flag is still null and the import platform is Office365GraphAPI.
            // A false input leaves it null, so a later true can still set it, and once true it
            // stays true.
            if (!_isOffice365ItemLimitMet.HasValue && _configuration.MigrationPlatformImport == MigrationPlatformImport.Office365GraphAPI)
            {
                if (isLimitMetForUser)
                {
                    _isOffice365ItemLimitMet = true;
                }
            }
        }

        protected void SaveUnitReport(T unit)
        {
            if (unit.IsLimited)
            {
                // Interlocked keeps the count exact when units are saved from concurrent parallel
                // bodies.
                Interlocked.Increment(ref _limitationCount);
            }

            _scanReportUnitsManager.Save(unit);
        }

        protected string ExtractMimeTypeFromPath(string path)
        {
            var mimeType = string.Empty;
            if (!string.IsNullOrEmpty(path))
            {
                // Paths with no usable extension yield the empty string rather than a MIME type.
                var ext = StringUtil.GetExtensionSafe(path);
                if (!string.IsNullOrEmpty(ext))
                {
                    mimeType = StringUtil.GetMimeTypeFromExtension(ext);
                }
            }
            return mimeType;
        }

        protected static string ConvertDateTimeToString(DateTime datetime)
        {
            // Year-month-day, then hours, minutes and seconds without separators, so the text
            // contains no colons and fits into file names.
            return datetime.ToString("yyyy-MM-dd HHmmss");
        }

        /// <summary>
        /// Returns count of directories do the file
        /// </summary>
        /// <returns>count of directories</returns>
        protected virtual int ExtractPathDeep(string path, int userFolderPathDeep = 0, StringSplitOptions splitOptions = StringSplitOptions.None)
        {
            int res = 0;
            if (!string.IsNullOrEmpty(path))
            {
                // Example: "/a/b/file.txt" trims to "a/b/file.txt", splits into 3 parts, and with
                // userFolderPathDeep 1 gives 2. With StringSplitOptions.None a double slash adds
                // an empty part that is counted.
                res = path.TrimStart('/').Split(new[] { '/' }, splitOptions).Length - userFolderPathDeep;
                // A path shallower than the user folder would go negative, so it is clamped to 0;
                // null or empty paths also give 0.
                if (res < 0)
                {
                    res = 0;
                }
            }
            return res;
        }

        /// <summary>
        /// Return path deep of the folder to scan
        /// </summary>
        /// <param name="folderToScan">Forlder part of the path to scan</param>
        protected int ExtractUserFolderPathDeep(string folderToScan) =>
            folderToScan?.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Length ?? 0;

        /// <summary>
        /// Return the message id of root user folder
        /// <para>This id will write in the "PARENT_MESSAGE_ID" column of the report file. Root folder is a parent for user folders</para>
        /// </summary>
        protected static string GetMessageId(string id, string userId) =>
            string.Format(Resources.RScan.FormatIdEnvironmentScanUnit, id, userId);

        /// <summary>
        /// Delegates the rule check to DocumentFilter with this scanner's configuration.
        /// </summary>
        protected bool CheckDocumentRules(DocumentFilterModel documentToFilter) =>
            DocumentFilter.CheckDocumentRules(_configuration, documentToFilter);

        /// <summary>
        /// Builds a snapshot of the counters without taking any locks, so it should be read after
        /// the scan finishes. Unique folders come from the directory set's size, and errors from
        /// the list length.
        /// </summary>
        public virtual FileReportDataBase GetScanEnvironmentFileReport()
        {
            var fileReport = new FileReportDataBase()
            {
                From = _configuration.DocumentsFromDate,
                To = _configuration.DocumentsToDate,
                UniqueFileCount = _uniqueFileCount,
                UniqueFolderCount = _totalUniqueDirectories.Count,
                TotalFileCount = _totalFileCount,
                TotalFolderCount = _totalFolderCount,
                TotalPermissionCount = _totalPermissionCount,
                UniqueFileSize = _totalUniqueFileSize,
                TotalFileSize = _totalFileSize,
                IsOffice365LimitMet = _isOffice365ItemLimitMet.GetValueOrDefault(false),
                TotalSkippedFilesCount = _totalSkippedFilesCount,
                ErrorCount = _errors.Count,
                LimitationCount = _limitationCount,
                TotalExternalPermissionCount = _totalExternalPermissionCount
            };

            return fileReport;
        }

        protected virtual void GenerateReports()
        {
            try
            {
                // One timestamp is shared so every generated file name and the HTML summary carry
                // the same time.
                var reportDate = DateTime.Now;
                var generatedFileNames = GenerateCommonReports(reportDate);

                // The summary is written even if no CSV files were produced, with an empty name
                // list.
                _htmlReportWriter.WriteFileReportSummary(GetScanEnvironmentFileReport(), reportDate, generatedFileNames);
            }
            catch (Exception exc)
            {
                // Any failure here is logged and not rethrown, so a scan never fails because of
                // reporting.
                _logger.Error(exc, Resources.RScan.ErrorMessageGenerateReport);
            }
        }

        #endregion Protected
    }
}
