/*
 * Per-migration statistics addressed by application name. They cover totals, item statistics that
 * can be paged and sorted with an optional filter and states, and per-user details, states and
 * statuses. They also give failed counts, and parallel and multiple-source-account statistics.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.ParallelMigration;
using PoweredBy.Common.Models;
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories.Interfaces;

public interface IStatisticMigrationRepository
{
    TotalStatisticEntry GetTotalStatistics(string applicationName);
    /// <summary>
    /// pageSize and pageNumber are nullable. filter and states are optional and null by default.
    /// </summary>
    MigrationItemsStatisticsEntry GetMigrationItemsStatistics(string applicationName, int? pageSize, int? pageNumber, string sortColumn, SortDirection sortDirection,
        string filter = null, List<MigrationState> states = null);
    BaseMigrationItemsStatisticsEntry GetBaseMigrationItemsStatistics(string applicationName);
    MigrationDetailsFilteredResult GetMigrationDetails(string applicationName, string userId, MigrationItemsDetailsFilter filter);
    /// <summary>
    /// Returns a MigrationState, while GetMigrationItemStatus returns the same user's status as a
    /// string.
    /// </summary>
    MigrationState GetMigrationItemState(string applicationName, string userId);
    int GetFailedUsersCount(string applicationName);
    /// <summary>
    /// Items (not users) in the failed item tables of the migration's database.
    /// </summary>
    int GetTotalSupportedFailedItemsCount(string applicationName);
    string GetMigrationItemStatus(string applicationName, string userId);
    UserStatisticEntry GetUserStatisticEntry(string applicationName, string userId);
    /// <summary>
    /// Batch forms take lists of user ids and return a list.
    /// </summary>
    List<UserStatisticEntry> GetUserStatisticEntries(string applicationName, List<string> ids);
    List<ParallelStatistics> GetParallelStatistics(string applicationName, List<string> userIds);
    /// <summary>
    /// Selects by states instead of by user ids.
    /// </summary>
    List<ParallelStatistics> GetParallelStatisticsByStates(string applicationName, List<MigrationState> states);
    ActiveParallelStatsState GetParallelStatsState(string applicationName);
    List<MultipleSourceAccountUserStatistics> GetMultipleSourceAccountUserStatistics(string applicationName, List<string> userIds);
}
