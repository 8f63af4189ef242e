/*
 * Builds a new ItemStatistics wrapper on each call, around StatisticsManager's user statistics for
 * the given configuration and import name.
 */
using mireza.Migration.Core;

namespace mireza.Migration.MigrationProcess.CheckItemState
{
    public class ItemStatisticsManager : IItemStatisticsManager
    {
        public IItemStatistics GetItemStatistics(Configuration configuration, string importName)
        {
            return new ItemStatistics(StatisticsManager.GetUserStatistics(configuration, importName));
        }
    }
}
