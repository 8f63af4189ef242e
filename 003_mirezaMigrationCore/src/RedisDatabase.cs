/*
 * Named Redis data areas, numbered 0 to 2 in declaration order.
 */
namespace mireza.Migration.Core
{
    public enum RedisDatabase
    {
        MigrationHistory,
        Statistics,
        TempDataStatistics,
    }
}
