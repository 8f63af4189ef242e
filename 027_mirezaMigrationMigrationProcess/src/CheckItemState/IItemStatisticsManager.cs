/*
 * Finds the statistics object for one item by configuration and import name.
 */
namespace mireza.Migration.MigrationProcess.CheckItemState
{
    using mireza.Migration.Core;

    public interface IItemStatisticsManager
    {
        IItemStatistics GetItemStatistics(Configuration configuration, string importName);
    }
}
