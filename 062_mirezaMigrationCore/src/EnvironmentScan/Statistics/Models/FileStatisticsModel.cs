/*
 * Describes the summed file scan totals for one migration request and the SQL that stores and
 * reads them in filescan_statistics. BuildQuery builds a SELECT whose shared columns apply to
 * every report type and whose extra columns depend on the report type; each alias is a property
 * name taken by nameof, so BuildFromDictionary can fill the matching properties from a result row.
 * InsertQuery and InsertFileQuery write rows, IsItemLimitMetQuery counts rows up to a limit, and
 * ClearQuery empties the table.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System.Collections.Generic;
using System.Text;

namespace mireza.Migration.Core.EnvironmentScan.Statistics.Models
{
    public class FileStatisticsModel
    {
        public FileStatisticsModel() { }

        /// <summary>
        /// Alias of count(*), so it counts the request's rows in filescan_statistics.
        /// </summary>
        public long TotalFileCount { get; set; }

        public long TotalFileSize { get; set; }

        public long TotalFolderCount { get; set; }

        public long TotalPermissionCount { get; set; }

        /// <summary>
        /// Nullable; BuildQuery selects it only for the two data transfer report types, as 1 or 0.
        /// </summary>
        public bool? IsOverLimit { get; set; }

        /// <summary>
        /// SharePoint fills it from IssueCount and the data transfer types from limitedCount; the
        /// Google Drive query selects no value for it.
        /// </summary>
        public long TotalSkippedFileCount { get; set; }

        public long ErrorCount { get; set; }

        public long LimitationCount { get; set; }

        public long TotalExternalPermissionCount { get; set; }

        /// <summary>
        /// Along with TeamFilesSize, TeamFilesCount and OrphanedFoldersCount, selected only for
        /// Google Drive reports.
        /// </summary>
        public long TeamFoldersCount { get; set; }

        public long TeamFilesSize { get; set; }

        public long TeamFilesCount { get; set; }

        public long OrphanedFoldersCount { get; set; }

        /// <summary>
        /// Selected for SharePoint as a summed column and for the data transfer types as a count of
        /// rows whose externallyShared is above 0.
        /// </summary>
        public long FileCountSharedExternally { get; set; }

        public long FolderCountSharedExternally { get; set; }

        /// <summary>
        /// Selected for Google Drive as a summed column and for the data transfer types.
        /// </summary>
        public long FileCountOwnedExternally { get; set; }

        public long FolderCountOwnedExternally { get; set; }

        ///<summary>
        /// SharePoint libraries
        ///</summary>

        public long TotalLibraryCount { get; set; }

        public long TotalLibraryCountEmpty { get; set; }

        public long TotalLibraryCountLastModifiedOver12Months { get; set; }

        public long TotalLibraryCountVersioningEnabled { get; set; }

        public long TotalCheckOutFiles { get; set; }

        public long TotalSiteCollectionAdministrators { get; set; }

        /// <summary>
        /// Build query by environment type
        /// </summary>
        /// <param name="reportType"></param>
        /// <returns></returns>
        public static string BuildQuery(EnvironmentScanReportType reportType)
        {
            // Columns every report type gets; count(*) counts rows and the rest are sums over the
            // request's rows.
            var sb = new StringBuilder($"SELECT count(*) as {nameof(TotalFileCount)}");
            sb.Append($", sum(size) as {nameof(TotalFileSize)}");
            sb.Append($", sum(foldercount) as {nameof(TotalFolderCount)}");
            sb.Append($", sum(permissioncount) as {nameof(TotalPermissionCount)}");
            // ErroredCount is summed like the other columns, so its value is taken
            // from all rows of the request.
            sb.Append($", sum(ErroredCount) as {nameof(ErrorCount)}");
            sb.Append($", sum(containsLimitedItems) as {nameof(LimitationCount)}");

            // A report type without a case here keeps just the shared columns, so the result row
            // has no column for its type-specific properties.
            switch (reportType)
            {
                case EnvironmentScanReportType.SharePoint:
                    // The comma is appended on its own here, while the other fragments carry it at
                    // their start.
                    sb.Append(',');
                    sb.Append($"sum(sharedexternally) as {nameof(TotalExternalPermissionCount)}");
                    sb.Append($", sum(TotalFolderSharedExternally) as {nameof(FolderCountSharedExternally)}, sum(TotalFileSharedExternally) as {nameof(FileCountSharedExternally)}");
                    sb.Append($", sum(IssueCount) as {nameof(TotalSkippedFileCount)}");
                    break;
                case EnvironmentScanReportType.GoogleDrive:
                    sb.Append($", sum(externallyShared) as {nameof(TotalExternalPermissionCount)}");
                    sb.Append($", sum(teamfoldercount) as {nameof(TeamFoldersCount)}");
                    sb.Append($", sum(TeamFilesSize) as {nameof(TeamFilesSize)}, sum(TeamFilesCount) as {nameof(TeamFilesCount)}");
                    sb.Append($", sum(orphanedFolderCount) as {nameof(OrphanedFoldersCount)}");
                    sb.Append($", sum(TotalFolderOwnedExternally) as {nameof(FolderCountOwnedExternally)}");
                    sb.Append($", sum(TotalFileOwnedExternally) as {nameof(FileCountOwnedExternally)}");
                    break;
                case EnvironmentScanReportType.DataTransferAndShare:
                case EnvironmentScanReportType.DataTransferAndRemove:
                    sb.Append($", sum(externallyShared) as {nameof(TotalExternalPermissionCount)}");
                    // Gives 1 when the request's errored values add up to more than 100, else 0;
                    // for example a total of 150 gives 1 and a total of 100 gives 0.
                    sb.Append($", IF(sum(errored) > 100, 1, 0) as {nameof(IsOverLimit)}");
                    sb.Append($", sum(limitedCount) as {nameof(TotalSkippedFileCount)}");
                    // Counts rows rather than summing values: three rows with externallyShared 3,
                    // 0 and 5 give 2.
                    sb.Append($",  sum(IF(externallyShared>0, 1, 0)) as {nameof(FileCountSharedExternally)}");
                    sb.Append($",  sum(IF(folder AND externallyShared>0, 1, 0)) as {nameof(FolderCountSharedExternally)}");
                    sb.Append($",  sum(IF(externallyShared>0, 1, 0)) as {nameof(FileCountOwnedExternally)}");
                    sb.Append($",  sum(IF(isPremium = 0 AND (folder OR externallyShared>0), 1, 0)) as {nameof(FolderCountOwnedExternally)}");
                    break;
            }

            // from
            sb.Append(" from filescan_statistics where migrationRequestSourceAppsId=@" + nameof(ParameterValues.RequestId));

            return sb.ToString();
        }

        /// <summary>
        /// The table BuildQuery reads, in the file statistics store: one row per scanned file, as
        /// uniquefiles holds one per unique file (BuildQuery's count(*) is the file count, and
        /// IsItemLimitMetQuery counts the rows against the item limit). FileScanStatistics.Save
        /// writes an item's totals in its first file's row and one row for each further file; the
        /// table holds every column the report types' queries name.
        /// </summary>
        public const string CreateTableQuery = "CREATE TABLE IF NOT EXISTS filescan_statistics (id TEXT NOT NULL PRIMARY KEY, " +
            "migrationRequestSourceAppsId TEXT, size INTEGER NOT NULL DEFAULT 0, foldercount INTEGER NOT NULL DEFAULT 0, " +
            "permissioncount INTEGER NOT NULL DEFAULT 0, ErroredCount INTEGER NOT NULL DEFAULT 0, containsLimitedItems INTEGER NOT NULL DEFAULT 0, " +
            "sharedexternally INTEGER NOT NULL DEFAULT 0, externallyShared INTEGER NOT NULL DEFAULT 0, " +
            "TotalFolderSharedExternally INTEGER NOT NULL DEFAULT 0, TotalFileSharedExternally INTEGER NOT NULL DEFAULT 0, " +
            "TotalFolderOwnedExternally INTEGER NOT NULL DEFAULT 0, TotalFileOwnedExternally INTEGER NOT NULL DEFAULT 0, " +
            "IssueCount INTEGER NOT NULL DEFAULT 0, teamfoldercount INTEGER NOT NULL DEFAULT 0, TeamFilesSize INTEGER NOT NULL DEFAULT 0, " +
            "TeamFilesCount INTEGER NOT NULL DEFAULT 0, orphanedFolderCount INTEGER NOT NULL DEFAULT 0)";

        /// <summary>Writes (or rewrites) one item's row; the values come as parameters.</summary>
        public const string InsertQuery = "INSERT OR REPLACE INTO filescan_statistics (id, migrationRequestSourceAppsId, size, foldercount, " +
            "permissioncount, ErroredCount, containsLimitedItems, sharedexternally, externallyShared, TotalFolderSharedExternally, " +
            "TotalFileSharedExternally, TotalFolderOwnedExternally, TotalFileOwnedExternally, IssueCount, teamfoldercount, TeamFilesSize, " +
            "TeamFilesCount, orphanedFolderCount) VALUES (@id, @RequestId, @size, @foldercount, @permissioncount, @ErroredCount, " +
            "@containsLimitedItems, @externallyShared, @externallyShared, @TotalFolderSharedExternally, @TotalFileSharedExternally, " +
            "@TotalFolderOwnedExternally, @TotalFileOwnedExternally, @IssueCount, @teamfoldercount, @TeamFilesSize, @TeamFilesCount, " +
            "@orphanedFolderCount)";

        /// <summary>A further file's row of an item: its other columns stay 0.</summary>
        public const string InsertFileQuery = "INSERT OR REPLACE INTO filescan_statistics (id, migrationRequestSourceAppsId) VALUES (@id, @RequestId)";

        /// <summary>
        /// Deletes every request's rows, whereas the reads filter on one request.
        /// </summary>
        public const string ClearQuery = "DELETE FROM filescan_statistics";

        public static string IsItemLimitMetQuery()
        {
            return $"SELECT count(*) FROM(SELECT id FROM filescan_statistics where migrationRequestSourceAppsId" +
                $"=@{nameof(ParameterValues.RequestId)} LIMIT @{nameof(ParameterValues.Limit)}) MyCount";
        }

        /// <summary>
        /// Relies on BuildQuery's aliases matching this type's property names.
        /// </summary>
        public static FileStatisticsModel BuildFromDictionary(Dictionary<string, object> values)
        {
            var result = EnvironmentStatisticsHelper.BuildFromDictionary<FileStatisticsModel>(values);
            return result;
        }
    }
}
