/*
 * Records one scanned item's file statistics: errors, unique files, unique folders and totals. The
 * constructor opens four stores under the application name, which is the key the aggregator later
 * reads with. It then creates the totals entity with the given id and creates the report tables.
 * AddError, AddUniqueFile and AddUniqueFolder write at once, while callers fill the totals on
 * Entity and persist them with Save.
 */
using System;
using mireza.Common;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.EnvironmentScan.Statistics.Models;

namespace mireza.Migration.Core.EnvironmentScan.Statistics.File
{
    public class FileScanStatistics
    {
        private readonly NLog.Logger _log = NLog.LogManager.GetLogger(nameof(FileScanStatistics));
        private readonly string _configurationId;
        private readonly mireza.Common.IDbAccess _uniqueFileFactory = null;
        private readonly mireza.Common.IDbAccess _uniqueFolderFactory = null;
        private readonly mireza.Common.IDbAccess _errorFactory;
        private readonly mireza.Common.IDbAccess _statisticsFactory;
        /// <summary>
        /// Counts only the errors added through this instance that are not user-level. Save reports
        /// it as ErroredCount.
        /// </summary>
        private long _errorCount;
        /// <summary>The item's file rows written so far: its totals row counts as the first file.</summary>
        private long _fileRows = 1;

        private FileScanStatisticsEntity _dataBase;

        /// <summary>
        /// The creator is checked before the configuration, so when both are null the exception
        /// names dbAccessCreator. The id parameter becomes the totals entity's Id.
        /// </summary>
        public FileScanStatistics(Configuration configuration, string id, IDbAccessCreator dbAccessCreator)
        {
            if (dbAccessCreator == null)
            {
                throw new ArgumentNullException(nameof(dbAccessCreator));
            }

            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            _configurationId = configuration.ApplicationName;
            _uniqueFileFactory = dbAccessCreator.Create(configuration, typeof(UniqueFileEntity), _configurationId, true);
            _uniqueFolderFactory = dbAccessCreator.Create(configuration, typeof(UniqueFolderEntity), _configurationId, true);
            _errorFactory = dbAccessCreator.Create(configuration, typeof(ScanErrorEntity), _configurationId, true);

            // The statistics store is keyed by the application name like the other three stores
            // (EnvironmentStatisticsAggregator reads it so); its type needs a user id.
            _statisticsFactory = dbAccessCreator.Create(configuration, typeof(FileScanStatisticsEntity), _configurationId, true);
            SetDataBaseObject(new FileScanStatisticsEntity(configuration, _configurationId, id, _statisticsFactory));

            // The tables the aggregator's report queries read (filescan_statistics, uniquefiles).
            _statisticsFactory.ExecuteCustomQuery(FileStatisticsModel.CreateTableQuery);
            _uniqueFileFactory.ExecuteCustomQuery(UniqueFilesStatisticsModel.CreateTableQuery);
        }

        public FileScanStatisticsEntity Entity => _dataBase;

        private void SetDataBaseObject(FileScanStatisticsEntity dataBase)
        {
            _dataBase = dataBase;
        }

        /// <summary>
        /// Each call gets a fresh GUID as its Id, so a repeated message becomes a separate row. A
        /// user-level error is stored but leaves _errorCount unchanged.
        /// </summary>
        public void AddError(string userId, string message, bool isUserLevel)
        {
            ScanErrorEntity errorEntity = new ScanErrorEntity
            {
                Id = Guid.NewGuid().ToString(),
                UserId = userId,
                Message = message,
                ScanType = ScanType.File,
                UserLevelError = isUserLevel
            };

            _errorFactory.Save(errorEntity);
            if (!isUserLevel)
            {
                _errorCount++;
            }
        }

        /// <summary>
        /// Exceptions are logged and swallowed, so the caller never learns that a save failed. For
        /// example, with TotalFileCount 4 the first Save adds rows id/1 to id/3 and leaves
        /// _fileRows at 4. If the count later rises to 6, the next Save adds id/4 and id/5. A count
        /// of 0 or 1 adds no extra rows.
        /// </summary>
        public void Save()
        {
            try
            {
                // The entity is stored before any report-table rows are written, so it is saved
                // even if an insert that follows throws.
                Entity.Save(true);
                // The item's first file's row of the report table, with the item's totals, under the
                // scan's (application's) id.
                _statisticsFactory.ExecuteCustomQuery(FileStatisticsModel.InsertQuery, new Dictionary<string, object>
                {
                    { "@id", Entity.Id },
                    { "@" + nameof(ParameterValues.RequestId), _configurationId },
                    { "@size", Entity.TotalFileSize },
                    { "@foldercount", Entity.TotalFolderCount },
                    { "@permissioncount", Entity.TotalPermissionCount },
                    { "@ErroredCount", _errorCount },
                    { "@containsLimitedItems", Entity.LimitationCount },
                    { "@externallyShared", Entity.TotalExternalPermissionCount },
                    { "@TotalFolderSharedExternally", Entity.FolderCountSharedExternally },
                    { "@TotalFileSharedExternally", Entity.FileCountSharedExternally },
                    { "@TotalFolderOwnedExternally", Entity.FolderCountOwnedExternally },
                    { "@TotalFileOwnedExternally", Entity.FileCountOwnedExternally },
                    { "@IssueCount", Entity.TotalSkippedFileCount },
                    { "@teamfoldercount", Entity.TeamFoldersCount },
                    { "@TeamFilesSize", Entity.TeamFilesSize },
                    { "@TeamFilesCount", Entity.TeamFilesCount },
                    { "@orphanedFolderCount", Entity.OrphanedFoldersCount }
                });
                // One row for each further file the item counted since the last save.
                for (; _fileRows < Entity.TotalFileCount; _fileRows++)
                {
                    // The row id joins the item id and the running row number. Because _fileRows
                    // advances only after a successful insert, a row that failed is attempted
                    // again on the next Save.
                    _statisticsFactory.ExecuteCustomQuery(FileStatisticsModel.InsertFileQuery, new Dictionary<string, object>
                    {
                        { "@id", Entity.Id + "/" + _fileRows },
                        { "@" + nameof(ParameterValues.RequestId), _configurationId }
                    });
                }
            }
            catch (Exception exc)
            {
                _log.Error(exc, "Error Saving Scan!");
            }
        }

        /// <summary>
        /// Writes the file twice: once through the store's Save and once into the report table.
        /// Only the store's result is returned, so the outcome of the report insert is not reported
        /// to the caller.
        /// </summary>
        public bool AddUniqueFile(string id, long size)
        {
            UniqueFileEntity entity = new UniqueFileEntity
            {
                Id = id,
                Size = size
            };
            var saved = _uniqueFileFactory.Save(entity);
            _uniqueFileFactory.ExecuteCustomQuery(UniqueFilesStatisticsModel.InsertQuery, new Dictionary<string, object> { { "@id", id }, { "@size", size } });
            return saved;
        }

        /// <summary>
        /// Writes only to the folder store, whose rows the aggregator counts without any filter.
        /// </summary>
        public bool AddUniqueFolder(string id)
        {
            UniqueFolderEntity entity = new UniqueFolderEntity
            {
                Id = id,
            };
            return _uniqueFolderFactory.Save(entity);
        }
    }
}
