/*
 * Lets callers pick a Redis database by RedisDatabase value, cast to its integer index.
 */
using StackExchange.Redis;

namespace mireza.Migration.Core
{
    public static class RedisExtensions
    {
        public static IDatabase GetDatabase(this ConnectionMultiplexer multiplexer, RedisDatabase database)
        {
            return multiplexer.GetDatabase((int)database);
        }
    }
}
