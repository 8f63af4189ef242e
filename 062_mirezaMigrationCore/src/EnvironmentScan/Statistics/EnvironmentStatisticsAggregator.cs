/*
 * Builds file and mail summary reports for an environment scan from the stores the scan wrote
 * under the application name. The constructor calls Init, which opens the file stores, the mail
 * stores or both, depending on the source option. Init also builds the count and totals queries
 * for those stores and creates the report tables. GetSummaryFileReport combines unique-file
 * totals, the unique folder count, the main totals with the over-limit flag and the error count,
 * and the user-level error count into one FileReportDataBase, which it may wrap in a report-type
 * subclass. GetSummaryEmailReport and GetMailResultStats do the same for mail, and the second adds
 * one entry per user row. Clear resets every store that was opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.EnvironmentScan.Dropbox;
using mireza.Migration.Core.EnvironmentScan.GoogleDrive;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using mireza.Migration.Core.EnvironmentScan.SharePoint;
using mireza.Migration.Core.EnvironmentScan.Statistics.File;
using mireza.Migration.Core.EnvironmentScan.Statistics.Mail;
using mireza.Migration.Core.EnvironmentScan.Statistics.Models;
using mireza.Migration.Core.Interfaces;
using NLog;

namespace mireza.Migration.Core.EnvironmentScan.Statistics
{
    /// <summary>
    /// One instance serves one report type and one source option, both fixed at construction. Init
    /// sets every store and query field once; no later method reassigns them.
    /// </summary>
    public class EnvironmentStatisticsAggregator : IEnvironmentStatisticsAggregator
    {
        private readonly Configuration _configuration;
        private readonly EnvironmentScanReportType _reportType;
        /// <summary>
        /// The seven store handles. Each one is null unless Init opened it for the source option,
        /// which is why Clear reaches them only through null-conditional calls.
        /// </summary>
        private mireza.Common.IDbAccess _scanFileErrorFactory;
        private mireza.Common.IDbAccess _scanMailFolderFactory;
        private mireza.Common.IDbAccess _statisticsDataFactory;
        private mireza.Common.IDbAccess _uniqueFileFactory;
        private mireza.Common.IDbAccess _uniqueFolderFactory;
        private mireza.Common.IDbAccess _mailErrorFactory;
        private mireza.Common.IDbAccess _statisticsMailDataFactory;
        /// <summary>
        /// SQL texts built in Init. A file query is null exactly when its file store is null, and a
        /// mail query exactly when its mail store is null.
        /// </summary>
        private string _totalFileQuery;
        private string _uniqueFilesQuery;
        private string _uniqueFolderQuery;
        private string _errorCountQuery;
        private string _isItemLimitMetQuery;
        private string _totalEmailQuery;
        private string _totalFolderQuery;
        private string _totalEmailErrors;
        private string _totalEmailUserLevelErrors;
        private string _totalFileUserLevelErrors;
        /// <summary>
        /// The values of the report queries' parameters: this scan's rows are those written under
        /// the application name (FileScanStatistics and EmailStatsAggregator write them so).
        /// </summary>
        private Dictionary<string, object> _queryParameters;
        /// <summary>
        /// Decides which half of the fields Init fills in. With File, the mail stores and queries
        /// stay null. With Email, the file ones stay null.
        /// </summary>
        private readonly ScanSourceOption _scanSourceOption;
        private readonly IDbAccessCreator _dbAccessCreator;

        /// <summary>
        /// Both null checks run before Init, so a missing argument throws ArgumentNullException
        /// before any store is opened. A failure inside Init is logged and rethrown, so it surfaces
        /// from this constructor.
        /// </summary>
        public EnvironmentStatisticsAggregator(Configuration configuration,
            EnvironmentScanReportType reportType, ScanSourceOption scanSourceOption, IDbAccessCreator dbAccessCreator)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _dbAccessCreator = dbAccessCreator ?? throw new ArgumentNullException(nameof(dbAccessCreator));
            _reportType = reportType;
            _scanSourceOption = scanSourceOption;
            Init();
        }

        /// <summary>
        /// One logger shared by every instance; both Init and the report methods log through it
        /// before rethrowing.
        /// </summary>
        private static readonly NLog.Logger _log = LogManager.GetLogger(nameof(EnvironmentStatisticsAggregator));

        /// <summary>
        /// Must run before any report method, because it is the only place the stores and queries
        /// are assigned. Any exception from opening a store or creating a table is logged and
        /// rethrown.
        /// </summary>
        private void Init()
        {
            try
            {
                // Only the totals query, the over-limit query and the email totals query receive
                // these parameters. The count queries run without them and count every row in
                // their table.
                _queryParameters = new Dictionary<string, object>
                {
                    { "@" + nameof(ParameterValues.RequestId), _configuration.ApplicationName },
                    { "@" + nameof(ParameterValues.Limit), OverLimitChecker.SHARED_DRIVE_OVER_LIMIT }
                };

                // Only File and Both open the file stores. Calling GetSummaryFileReport when the
                // source is Email dereferences a null store.
                if (_scanSourceOption == ScanSourceOption.File || _scanSourceOption == ScanSourceOption.Both)
                {
                    // All four file stores are opened with the application name as their key, the
                    // same key FileScanStatistics uses when it writes, so both sides reach the
                    // same rows.
                    _uniqueFileFactory = _dbAccessCreator.Create(_configuration, typeof(UniqueFileEntity), _configuration.ApplicationName, true);
                    _uniqueFolderFactory = _dbAccessCreator.Create(_configuration, typeof(UniqueFolderEntity), _configuration.ApplicationName, true);
                    _statisticsDataFactory = _dbAccessCreator.Create(_configuration, typeof(FileScanStatisticsEntity), _configuration.ApplicationName, true);
                    _scanFileErrorFactory = _dbAccessCreator.Create(_configuration, typeof(ScanErrorEntity), _configuration.ApplicationName, true);

                    _totalFileQuery = FileStatisticsModel.BuildQuery(_reportType);
                    _uniqueFilesQuery = UniqueFilesStatisticsModel.BuildQuery();
                    // No WHERE clause, so every row in the unique-folder store is counted.
                    // UniqueFolderEntity's Id key keeps each folder id to one row.
                    _uniqueFolderQuery = $@"SELECT  
		                                Count(*) as Count 
	                                    FROM 
		                                {nameof(UniqueFolderEntity)}";
                    // Counts only errors that are not user-level. The next query counts the
                    // user-level ones, so the two counts together cover every file error row.
                    _errorCountQuery = $@"SELECT Count(*) as Count FROM {nameof(ScanErrorEntity)} WHERE {nameof(ScanErrorEntity.UserLevelError)} = 0";
                    _totalFileUserLevelErrors = $@"SELECT Count(*) as Count FROM {nameof(ScanErrorEntity)} WHERE {nameof(ScanErrorEntity.UserLevelError)} = 1";
                    _isItemLimitMetQuery = FileStatisticsModel.IsItemLimitMetQuery();
                    // Both report tables are created while the aggregator is being built. The
                    // totals and unique-file queries therefore have their tables even if no
                    // FileScanStatistics has written yet.
                    _statisticsDataFactory.ExecuteCustomQuery(FileStatisticsModel.CreateTableQuery);
                    _uniqueFileFactory.ExecuteCustomQuery(UniqueFilesStatisticsModel.CreateTableQuery);
                }

                // Only Both and Email open the mail stores. With File alone,
                // GetSummaryEmailReport and GetMailResultStats dereference null stores.
                if (_scanSourceOption == ScanSourceOption.Both ||
                    _scanSourceOption == ScanSourceOption.Email)
                {
                    _mailErrorFactory = _dbAccessCreator.Create(_configuration, typeof(EmailScanErrorEntity), _configuration.ApplicationName, true);
                    _scanMailFolderFactory = _dbAccessCreator.Create(_configuration, typeof(EmailScanFolderEntity), _configuration.ApplicationName, true);
                    _statisticsMailDataFactory = _dbAccessCreator.Create(_configuration, typeof(EmailScanStatisticsEntity), _configuration.ApplicationName, true);
                    _totalEmailQuery = EmailStatisticsModel.BuildQuery();
                    _statisticsMailDataFactory.ExecuteCustomQuery(EmailStatisticsModel.CreateTableQuery);
                    _totalFolderQuery = $@"SELECT 
		                                    Count(*) as Count 
	                                    FROM 
		                                    {nameof(EmailScanFolderEntity)}";
                    // Unlike the file error count, this one has no filter, so the email
                    // TotalErrors figure includes user-level errors as well.
                    _totalEmailErrors = $@"SELECT 
		                                    Count(*) as Count 
	                                    FROM 
		                                    {nameof(EmailScanErrorEntity)}";
                    _totalEmailUserLevelErrors = $@"SELECT 
		                                    Count(*) as Count 
	                                    FROM 
		                                    {nameof(EmailScanErrorEntity)}
                                        WHERE {nameof(ScanErrorEntity.UserLevelError)} == 1";
                }


            }
            catch (Exception exc)
            {

                // Rethrowing after logging makes the constructor fail, so no half-initialised
                // aggregator is handed out.
                _log.Error(exc, "Error Initializing {source}.", nameof(EnvironmentStatisticsAggregator));
                throw;
            }
        }

        /// <summary>
        /// Every reset is followed by the clear queries, in this fixed order. An exception is
        /// logged and swallowed, so a failure part way leaves the later stores as they were and
        /// gives the caller no signal.
        /// </summary>
        public void Clear()
        {
            try
            {
                _uniqueFileFactory?.Recreate();
                _uniqueFolderFactory?.Recreate();
                _statisticsDataFactory?.Recreate();
                _scanFileErrorFactory?.Recreate();
                _mailErrorFactory?.Recreate();
                _scanMailFolderFactory?.Recreate();
                _statisticsMailDataFactory?.Recreate();
                // The report tables are cleared by query after the store resets, and only through
                // the stores that own them; a store left null by Init skips its clear query.
                _statisticsDataFactory?.ExecuteCustomQuery(FileStatisticsModel.ClearQuery);
                _uniqueFileFactory?.ExecuteCustomQuery(UniqueFilesStatisticsModel.ClearQuery);
                _statisticsMailDataFactory?.ExecuteCustomQuery(EmailStatisticsModel.ClearQuery);
            }
            catch (Exception exc)
            {
                _log.Error(exc, "ERROR CLEARING STATS!");
            }
        }
        /// <summary>
        /// Reads unique files, unique folders, the main totals and user-level errors, in that
        /// order, then derives the limit type from the totals. Any exception is logged and
        /// rethrown.
        /// </summary>
        public FileReportDataBase GetSummaryFileReport()
        {
            try
            {
                UniqueFilesStatisticsModel uniqueModel = GetUniqueFilesStatistics();
                long uniqueFolders = GetUniqueFolders();
                FileStatisticsModel mainModel = GetFileStatistics();
                long userErrorLevel = GetUserLevelErrors();
                MigrationLimitType migrationLimit = GetMigrationLimitType(mainModel);

                // The date range comes from the document dates in the configuration, not from the
                // scanned data. ErrorCount is the non-user-level count, because GetFileStatistics
                // overwrote it.
                FileReportDataBase result = new FileReportDataBase
                {
                    To = _configuration.DocumentsToDate,
                    From = _configuration.DocumentsFromDate,
                    ErrorCount = mainModel.ErrorCount,
                    MigrationLimit = migrationLimit,
                    LimitationCount = mainModel.LimitationCount,
                    TotalExternalPermissionCount = mainModel.TotalExternalPermissionCount,
                    TotalFileCount = mainModel.TotalFileCount,
                    TotalFileSize = mainModel.TotalFileSize,
                    TotalFolderCount = mainModel.TotalFolderCount,
                    TotalPermissionCount = mainModel.TotalPermissionCount,
                    TotalSkippedFilesCount = mainModel.TotalSkippedFileCount,
                    UniqueFileCount = uniqueModel.Count,
                    UniqueFileSize = uniqueModel.Size,
                    UniqueFolderCount = uniqueFolders,
                    TotalUserLevelErrors = userErrorLevel
                };

                // Dropbox, Google Drive and both SharePoint types get a subclass built from the
                // base result plus their own fields from the same totals model. Every other report
                // type returns the base result unchanged.
                switch (_reportType)
                {
                    case EnvironmentScanReportType.NewDropbox:
                        return new DropboxReportAnalysisData(result)
                        {
                            TeamFoldersCount = mainModel.TeamFoldersCount,
                            TeamFilesSize = mainModel.TeamFilesSize,
                            TeamFilesCount = mainModel.TeamFilesCount
                        };

                    case EnvironmentScanReportType.GoogleDrive:
                        return new GoogleDriveReportAnalysisData(result)
                        {
                            FileCountOwnedExternally = mainModel.FileCountOwnedExternally,
                            FileCountSharedExternally = mainModel.FileCountSharedExternally,
                            FolderCountOwnedExternally = mainModel.FolderCountOwnedExternally,
                            FolderCountSharedExternally = mainModel.FolderCountSharedExternally
                        };
                    case EnvironmentScanReportType.NewSharepoint:
                    case EnvironmentScanReportType.DeprecatedSharepoint2010:
                        return new SharePointReportAnalysisDatabase(result)
                        {
                            TotalCheckedOutFiles = mainModel.TotalCheckOutFiles,
                            TotalLibraryCount = mainModel.TotalLibraryCount,
                            TotalLibraryCountVersioningEnabled = mainModel.TotalLibraryCountVersioningEnabled,
                            TotalLibraryCountEmpty = mainModel.TotalLibraryCountEmpty,
                            TotalLibraryCountLastModifiedOver12Months = mainModel.TotalLibraryCountLastModifiedOver12Months,
                            TotalSiteCollectionAdministrators = mainModel.TotalSiteCollectionAdministrators
                        };
                    default:
                        return result;
                }

            }
            catch (Exception exc)
            {

                _log.Error(exc, "Error While Gathering Environment Statistics!");
                throw;
            }
        }

        /// <summary>
        /// A null IsOverLimit counts as false. For example, an over-limit total with an Office365
        /// import gives Office365OverLimit; over the limit with any other import platform gives
        /// SharedDriveOverLimit; false or null gives None.
        /// </summary>
        private MigrationLimitType GetMigrationLimitType(FileStatisticsModel mainModel)
        {
            if (mainModel.IsOverLimit ?? false)
            {
                if (_configuration.MigrationPlatformImport == MigrationPlatformImport.Office365)
                {
                    return (MigrationLimitType.Office365OverLimit);
                }

                return (MigrationLimitType.SharedDriveOverLimit);
            }

            return MigrationLimitType.None;
        }

        /// <summary>
        /// Needs the mail stores. The dates come from the configuration's email range, and the
        /// folder and error totals come from unfiltered counts over their stores.
        /// </summary>
        public EmailStats GetSummaryEmailReport()
        {
            try
            {
                EmailStatisticsModel mainModel = GetEmailStatistics();
                long uniqueFolders = GetEmailFolders();
                long totalErrors = GetEmailErrorCount();
                long userLevelErrors = GetUserEmailErrorCount();

                return new EmailStats
                {
                    To = _configuration.EmailToDate,
                    From = _configuration.EmailFromDate,
                    TotalEmails = mainModel.TotalEmails,
                    TotalSizeBytes = mainModel.TotalSizeBytes,
                    TotalErrors = totalErrors,
                    TotalFolders = uniqueFolders,
                    TotalUserLevelErrors = userLevelErrors
                };
            }
            catch (Exception exc)
            {
                _log.Error(exc, "Error While Gathering Email Environment Statistics!");
                throw;
            }
        }

        /// <summary>
        /// Copies the totals row into the model, where only matching non-null columns are set. A
        /// null result or a missing OverLimit column leaves IsOverLimit as the copy set it.
        /// Otherwise the value 1 gives true and any other long gives false; unboxing a value that
        /// is not a long throws InvalidCastException. ErrorCount is then replaced with the
        /// non-user-level count from the error store.
        /// </summary>
        private FileStatisticsModel GetFileStatistics()
        {
            FileStatisticsModel result = FileStatisticsModel.BuildFromDictionary(_statisticsDataFactory.ExecuteCustomQuery(_totalFileQuery, _queryParameters));

            Dictionary<string, object> customValues = _statisticsDataFactory.ExecuteCustomQuery(_isItemLimitMetQuery, _queryParameters);
            if (customValues != null && customValues.TryGetValue("OverLimit", out object val))
            {
                result.IsOverLimit = (long)val == 1;
            }

            result.ErrorCount = GetErrorCount();

            return result;
        }

        /// <summary>
        /// Hands the store's enumerable straight back, so the rows are read lazily as the caller
        /// enumerates them, not when this method returns.
        /// </summary>
        public IEnumerable<ScanErrorEntity> GetFileErrorsDeffered()
        {
            return _scanFileErrorFactory.GetObjectsDeferred<ScanErrorEntity>();
        }

        /// <summary>
        /// First builds the summary, then adds one entry per mail statistics row, each with its own
        /// error and folder lookups. The rows are enumerated lazily from the store. Any exception
        /// is logged and rethrown, and the partly built result is discarded.
        /// </summary>
        public MailScanResults GetMailResultStats()
        {
            try
            {
                EmailStats emailStats = GetSummaryEmailReport();
                MailScanResults resultDataBase = new MailScanResults
                {
                    Email = emailStats,
                    UserEmails = new Dictionary<string, UserEmailStatistics>()
                };

                foreach (EmailScanStatisticsEntity userStats in _statisticsMailDataFactory.GetObjectsDeferred<EmailScanStatisticsEntity>())
                {
                    // Errors are stored under the export user name (EmailStatsAggregator.TrackError,
                    // read so by RetryStatistics), the row's UserId.
                    List<EmailScanErrorEntity> errors = _mailErrorFactory.GetObjects<EmailScanErrorEntity>(new Dictionary<string, object>
                    {
                        {nameof(userStats.UserId), userStats.UserId}
                    });

                    // The dictionary indexer is used, so two statistics rows with the same Id
                    // leave only the later entry.
                    resultDataBase.UserEmails[userStats.Id] = new UserEmailStatistics(userStats)
                    {
                        LabelsOrFolders = _scanMailFolderFactory.GetObjects<EmailScanFolderEntity>(new Dictionary<string, object>
                        {
                            {nameof(userStats.UserId), userStats.Id}
                        }).Select(o => new EmailScanFolder
                        {
                            Key = o.Id,
                            Name = o.Name,
                            IsSubFolderOfInbox = o.IsSubFolderOfInbox,
                            IsReserved = o.IsReserved,
                            IsShared = o.IsShared
                        }).ToList(),
                        Errors = errors.Select(o => o.Message).ToList(),
                        UserLevelErrors = errors.Count(o => o.UserLevelError)
                    };
                }

                return resultDataBase;
            }
            catch (Exception exc)
            {
                _log.Error(exc, "Error While Gathering Email Environment Statistics!");
                throw;
            }
        }

        private UniqueFilesStatisticsModel GetUniqueFilesStatistics()
        {
            return UniqueFilesStatisticsModel
                .BuildFromDictionary(_uniqueFileFactory.ExecuteCustomQuery(_uniqueFilesQuery));
        }

        private long GetUniqueFolders()
        {
            return GetValueFromCustomQuery(_uniqueFolderFactory, _uniqueFolderQuery);
        }

        private long GetErrorCount()
        {
            return GetValueFromCustomQuery(_scanFileErrorFactory, _errorCountQuery);
        }

        private long GetUserLevelErrors()
        {
            return GetValueFromCustomQuery(_scanFileErrorFactory, _totalFileUserLevelErrors);
        }

        /// <summary>
        /// Reads the Count column of the query result. A stored long of 42 returns 42. A null
        /// result, a missing column, a null value or a value of any other type, such as an int,
        /// returns 0 rather than throwing.
        /// </summary>
        private long GetValueFromCustomQuery(mireza.Common.IDbAccess dbAccess, string query)
        {
            Dictionary<string, object> customValues = dbAccess.ExecuteCustomQuery(query);
            if (customValues != null && customValues.TryGetValue("Count", out object val))
            {
                if (!(val is long))
                {
                    return 0;
                }

                return (long)val;
            }

            return 0;
        }

        /// <summary>
        /// Unlike the count helpers, this passes the query parameters and copies every matching
        /// non-null column into the model.
        /// </summary>
        private EmailStatisticsModel GetEmailStatistics()
        {
            return EmailStatisticsModel.BuildFromDictionary(_statisticsMailDataFactory.ExecuteCustomQuery(_totalEmailQuery, _queryParameters));
        }

        private long GetEmailFolders()
        {
            return GetValueFromCustomQuery(_scanMailFolderFactory, _totalFolderQuery);
        }

        private long GetEmailErrorCount()
        {
            return GetValueFromCustomQuery(_mailErrorFactory, _totalEmailErrors);
        }

        private long GetUserEmailErrorCount()
        {
            return GetValueFromCustomQuery(_mailErrorFactory, _totalEmailUserLevelErrors);
        }
    }
}
