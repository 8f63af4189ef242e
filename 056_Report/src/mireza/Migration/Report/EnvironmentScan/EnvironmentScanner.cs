/*
 * Base class for scanners that run over a source environment. Each scanned item is checked against
 * limitation validators, and the scanner keeps file, folder, size and permission totals for a file
 * report. The constructor builds a report-units manager for T and then calls the virtual
 * InitValidators. Derived classes must call InitStatisticsDb before using AddError,
 * HandleGlobalException, CheckMigrationLimits or SaveUnitReport, because all of these go through
 * _statistics. The counters and their lock objects are protected, so derived scan code updates
 * them. GetScanEnvironmentFileReport reads the current totals into one report object.
 */
using mireza.Common;
using mireza.Common.Extensions;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.CsvMapping;
using mireza.Migration.Core.EnvironmentScan.Report;
using mireza.Migration.Core.EnvironmentScan.Statistics.File;
using mireza.Migration.Core.EnvironmentScan.Validation;
using mireza.Migration.Core.Interfaces;
using MelveVia.Grpc.Common.Models;
using NLog;
using PoweredBy.Common.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace mireza.Migration.Report.EnvironmentScan
{
    public abstract class EnvironmentScanner<T, R> where T : BaseEnvironmentScanUnit, new() where R : BaseEnvironmentScanUnitCsvMapping<T>, new()
    {
        /// <summary>
        /// The {0} placeholder receives the name of the MigrationLimitType flag that was just
        /// reached.
        /// </summary>
        private const string logLimitFormat = "Migration limit reached: {0}";

        protected Configuration _configuration;
        protected readonly ConcurrentBag<IScanItemValidator> _exchangeScanItemValidators;

        protected readonly ConcurrentBag<IScanItemValidator> _globalScanItemValidators;
        private readonly Logger logger = LogManager.GetLogger(nameof(EnvironmentScanner<T, R>));
        private bool showHtmlPage;
        /// <summary>
        /// Allows at most 50 scan operations at once by default. Derived classes may replace this
        /// instance.
        /// </summary>
        protected ParallelOptions _scanParallelOptions = new ParallelOptions { MaxDegreeOfParallelism = 50 };
        /// <summary>
        /// Only this list's Count reaches the report, as ErrorCount. AddError records errors in
        /// _statistics instead.
        /// </summary>
        protected List<ScanError> _errors;
        protected string _outputFolder;
        protected readonly object _totalFileSizeLock = new object();
        protected readonly object _uniqueFileSizeLock = new object();
        protected readonly object _permissionCountLock = new object();
        protected readonly object _permissionCountLockDetail = new object();
        private readonly object _readAndUpdateDocumentListLock = new object();
        protected readonly object _permissionExternalCountLock = new object();


        protected long _uniqueFileCount;

        protected long _uniqueFolderCount;

        protected long _totalFileCount;

        protected long _totalFolderCount;

        protected long _totalPermissionCount;

        protected long _totalUniqueFileSize;

        protected long _totalFileSize;

        protected long _totalSkippedFilesCount;

        protected long _limitationCount;

        protected long _totalExternalPermissionCount;

        /// <summary>
        /// Starts at None and gains flags one at a time through the bitwise OR in
        /// CheckMigrationLimits.
        /// </summary>
        protected MigrationLimitType _migrationLimit = MigrationLimitType.None;


        private readonly IScanReportUnitsManager _scanReportUnitsManager;

        protected FileScanStatistics _statistics;

        protected EnvironmentScanProcessOptions Options;


        protected readonly IHtmlFileReportWriter _htmlReportWriter;


        private readonly IDbAccessCreator _dbAccessCreator;
        /// <summary>
        /// The report's UniqueFolderCount is this set's Count, not the _uniqueFolderCount field.
        /// </summary>
        protected readonly ConcurrentHashSet<string> _totalUniqueDirectories = new ConcurrentHashSet<string>();
        protected readonly ConcurrentHashSet<string> _totalUniqueFiles = new ConcurrentHashSet<string>();

        protected EnvironmentScanner(Configuration configuration, IHtmlFileReportWriter htmlReportWriter,
            IDbAccessCreator dbAccessCreator)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _htmlReportWriter = htmlReportWriter ?? throw new ArgumentNullException(nameof(htmlReportWriter));
            _dbAccessCreator = dbAccessCreator ?? throw new ArgumentNullException(nameof(dbAccessCreator));

            _exchangeScanItemValidators = new ConcurrentBag<IScanItemValidator>();
            _globalScanItemValidators = new ConcurrentBag<IScanItemValidator>();

            _errors = new List<ScanError>();

            // InitValidators runs last. It is a virtual call made from the base constructor, so a
            // derived override runs before the derived constructor body and cannot rely on fields
            // that body assigns.
            _scanReportUnitsManager = new ScanReportUnitsManager<T>(_configuration, _dbAccessCreator);
            InitValidators();
        }

        public bool ShowHtmlPage { get => showHtmlPage; set => showHtmlPage = value; }

        public event EventHandler<ItemScanCompletedEventArgs> ItemScanCompletedEvent;

        public void CleanUp()
        {
            _scanReportUnitsManager.CleanUp();
        }


        /// <summary>
        /// Must be called before any member that touches _statistics, otherwise that member
        /// dereferences null.
        /// </summary>
        protected void InitStatisticsDb(string id)
        {
            _statistics = new FileScanStatistics(_configuration, id, _dbAccessCreator);
        }

        protected void AddError(string userId, string message, bool isUserLevel = false)
        {
            _statistics.AddError(userId, message, isUserLevel);
        }

        /// <summary>
        /// With a null item, both ids are empty, so the error is stored under an empty user id. The
        /// error is always marked as user-level.
        /// </summary>
        protected void HandleGlobalException(Exception ex, ItemToScan item = null)
        {
            var itemId = item == null ? string.Empty : item.ExportUserName;
            var itemLogId = item == null ? string.Empty : "UserId " + item.ExportUserName;

            logger.Error(ex, "{itemId}", itemLogId, ex.GetFlattenedMessage());
            AddError(itemId, $"{itemLogId}: Unhandled error occurred. View log for more details", true);
        }

        protected virtual bool IsExchangeDestination()
        {
            return _configuration.IsExchangeWsImport();
        }
        #region validations

        /// <summary>
        /// Adds the two Exchange validators only when the destination is an Exchange import. The
        /// global bag stays empty here, so overrides can fill it.
        /// </summary>
        protected virtual void InitValidators()
        {
            if (IsExchangeDestination())
            {
                _exchangeScanItemValidators.Add(new CommonExchangeScanItemValidator());
                _exchangeScanItemValidators.Add(new PathScanItemValidator(_configuration));
            }
        }

        /// <summary>
        /// Limitations from the Exchange validators come first, and only for an Exchange
        /// destination. The global validators follow. ConcurrentBag does not define the order in
        /// which validators within one bag are enumerated.
        /// </summary>
        protected virtual ScanItemValidationResult ValidateReportItem(ReportItemBase item)
        {
            var itemValidationResult = new ScanItemValidationResult();



            if (IsExchangeDestination())
            {
                foreach (var itemValidator in _exchangeScanItemValidators)
                {
                    foreach (var limitation in itemValidator.Validate(item)) itemValidationResult.Limitations.Add(limitation);
                }
            }

            foreach (var globalItemValidator in _globalScanItemValidators)
            {
                foreach (var limitation in globalItemValidator.Validate(item)) itemValidationResult.Limitations.Add(limitation);
            }

            return itemValidationResult;
        }


        #endregion

        /// <summary>
        /// Raised only when a handler is subscribed. The event args carry the item's key and its
        /// export user name.
        /// </summary>
        protected void ItemScanCompletedFire(ItemToScan item)
        {
            ItemScanCompletedEvent?.Invoke(this, new ItemScanCompletedEventArgs
            {
                ItemKey = item.ItemKey,
                Name = item.ExportUserName,
            });
        }


        /// <summary>
        /// Each limit is checked only until it is first reached. Once its flag is set, the checker
        /// is skipped for it. For example, the first Office 365 hit sets the flag, marks the
        /// statistics entity as over limit and logs one warning. Later calls do not repeat any of
        /// this.
        /// </summary>
        protected void CheckMigrationLimits(ScanProcessUserContextBase itemContext)
        {
            if (!_migrationLimit.HasFlag(MigrationLimitType.Office365OverLimit) &&
                OverLimitChecker.CheckOffice365Limit(_configuration.MigrationPlatformImport, itemContext))
            {
                _migrationLimit |= MigrationLimitType.Office365OverLimit;
                _statistics.Entity.IsOverLimit = true;
                logger.Warn(string.Format(logLimitFormat, MigrationLimitType.Office365OverLimit));
            }

            if (!_migrationLimit.HasFlag(MigrationLimitType.SharedDriveOverLimit) &&
                OverLimitChecker.CheckSharedDriveLimit(_configuration.MigrationPlatformImport, itemContext))
            {
                _migrationLimit |= MigrationLimitType.SharedDriveOverLimit;
                _statistics.Entity.IsOverLimit = true;
                logger.Warn(string.Format(logLimitFormat, MigrationLimitType.SharedDriveOverLimit));
            }
        }


        #region report manage

        /// <summary>
        /// A limited unit adds one to the statistics entity's LimitationCount before the manager
        /// saves it.
        /// </summary>
        protected void SaveUnitReport(T unit)
        {
            if (unit.IsLimited)
            {
                _statistics.Entity.LimitationCount++;
            }

            _scanReportUnitsManager.Save(unit);
        }

        #endregion

        /// <summary>
        /// Returns an empty string when the path is null or empty, or when it has no extension.
        /// </summary>
        protected string ExtractMimeTypeFromPath(string path)
        {
            string responseResult = string.Empty;

            if (!string.IsNullOrEmpty(path))
            {
                var extension = path.GetExtensionSafe();
                if (!string.IsNullOrEmpty(extension))
                {
                    responseResult = extension.GetMimeTypeFromExtension();
                }
            }

            return responseResult;
        }

        /// <summary>
        /// Example: "/a/b/c.txt" with userFolderPathDeep 1 becomes "a/b/c.txt" after the trim.
        /// Splitting gives 3 segments, so the result is 3 - 1 = 2. With the default None option,
        /// "a//b" counts its empty segment and gives 3. Negative results are clamped to 0.
        /// </summary>
        protected virtual int ExtractPathDeep(string path, int userFolderPathDeep = 0,
            StringSplitOptions splitOptions = StringSplitOptions.None)
        {
            int deep = 0;

            if (!string.IsNullOrEmpty(path))
            {
                deep = path.TrimStart('/').Split(new[] { '/' }, splitOptions).Length - userFolderPathDeep;
                if (deep < 0)
                {
                    deep = 0;
                }
            }

            return deep;
        }


        /// <summary>
        /// Empty segments are dropped, so "/home/docs/" gives 2. A null folder gives 0.
        /// </summary>
        protected int ExtractUserFolderPathDeep(string folderToScan)
        {
            return folderToScan?.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Length ?? 0;
        }


        /// <summary>
        /// For example, id "42" and userId "7" give "42_user_7".
        /// </summary>
        protected static string GetMessageId(string id, string userId)
        {
            return id + "_user_" + userId;
        }

        /// <summary>
        /// Delegates to DocumentFilter with the current configuration.
        /// </summary>
        protected bool CheckDocumentRules(DocumentFilterModel documentToFilter)
        {
            return DocumentFilter.CheckDocumentRules(_configuration, documentToFilter);
        }

        /// <summary>
        /// Reads the counters directly, without taking any of the lock objects. The date range is
        /// copied from the configuration.
        /// </summary>
        public virtual FileReportDataBase GetScanEnvironmentFileReport()
        {
            var fileReportDataBase = new FileReportDataBase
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
                MigrationLimit = _migrationLimit,
                TotalSkippedFilesCount = _totalSkippedFilesCount,
                ErrorCount = _errors.Count,
                LimitationCount = _limitationCount,
                TotalExternalPermissionCount = _totalExternalPermissionCount,
            };

            return fileReportDataBase;
        }

        /// <summary>
        /// The pattern comes from ReportConstants.dateFormat. DateTime.ToString(format) applies the
        /// current culture to any culture-sensitive parts of that pattern.
        /// </summary>
        protected static string ConvertDateTimeToString(DateTime datetime)
        {
            return datetime.ToString(ReportConstants.dateFormat);
        }
    }
}
