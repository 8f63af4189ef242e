/*
 * Lists six named databases numbered 0 to 5 by position; MigrationHistory is the default 0.
 */
namespace mireza.Migration.Core
{
    public enum RedisDatabase
    {
        MigrationHistory,
        Statistics,
        TempDataStatistics,
        FailedItemsRetry,
        MasterServiceMigrationData,
        UnknownTasks
    }
}
