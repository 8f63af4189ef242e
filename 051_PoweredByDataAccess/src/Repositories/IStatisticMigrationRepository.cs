/*
 * Declares statistic queries for a migration identified by an application name string. They cover
 * totals, per-item pages, per-user state, status and details, failed counts and parallel migration
 * stats, and each one returns a value. User ids here are strings, not Guids.
 */
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using mireza.Migration.Core.ParallelMigration;
using PoweredBy.Common.Models;
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories {
    public interface IStatisticMigrationRepository {
        TotalStatisticEntry GetTotalStatistics(string applicationName);
        /// <summary>
        /// pageSize comes before pageNumber here, the reverse of the GetPaged methods in the item
        /// and project repositories. filter, states and failedItems are optional and default to
        /// null, null and false.
        /// </summary>
        MigrationItemsStatisticsEntry GetMigrationItemsStatistics(string applicationName, int pageSize, int pageNumber, string sortColumn, SortDirection sortDirection, string filter = null, List<MigrationState> states = null, bool failedItems = false);
        BaseMigrationItemsStatisticsEntry GetBaseMigrationItemsStatistics(string applicationName);
        /// <summary>
        /// When omitted, parallelMigrationType defaults to the zero value of its enum.
        /// </summary>
        IList<ItemResultEntry> GetMigrationDetails(string applicationName, string userId, MigrationResultType migrationResultType, ItemResult.OperationType operationType, ParallelMigrationType parallelMigrationType = default(ParallelMigrationType));
        MigrationState GetMigrationItemState(string applicationName, string userId);
        int GetFailedUsersCount(string applicationName);
        string GetMigrationItemStatus(string applicationName, string userId);
        UserStatisticEntry GetUserStatisticEntry(string applicationName, string userId);
        List<UserStatisticEntry> GetUserStatisticEntries(string applicationName, List<string> ids);
        int GetTotalSupportedFailedItemsCount(string applicationName);
        List<ParallelStatistics> GetParallelStatistics(string applicationName, List<string> userIds);
        ActiveParallelStatsState GetParallelStatsState(string applicationName);
    }
}
