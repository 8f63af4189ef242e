using mireza.Migration.Core;

namespace mireza.Migration.MigrationProcess.CheckItemState
{
    /// <summary>
    /// A manager for the MigrationState to allow state tracking in migrations
    /// </summary>
    /// <seealso cref="mireza.Migration.MigrationProcess.CheckItemState.IItemStatisticsManager" />
    public class ItemStatisticsManager : IItemStatisticsManager
    {
        /// <summary>
        /// Gets the item statistics.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="importName">Name of the import.</param>
        /// <returns>IItemStatistics.</returns>
        public IItemStatistics GetItemStatistics(Configuration configuration, string importName)
        {
            // A new wrapper is built on every call; its state lives in the UserStatistics returned
            // for this configuration and import name.
            return new ItemStatistics(StatisticsManager.GetUserStatistics(configuration, importName));
        }
    }
}
