/*
 * Compile-time values shared by the migration statistics code: byte sizes, a history file name, a
 * poison-pill id, Redis range bounds and a send interval.
 */
namespace PoweredBy.MigrationStats
{
    public static class Constants
    {
        public const string MIGRATED_ITEM_HISTORY_FILE_NAME = "MigratedItemHistory.dat";
        public const int KEY_SIZE = 8; // 64-bit integer (unique key/64-bit value)
        public const int LONG_SIZE = 8;
        public const int INT_SIZE = 4;
        public const int DATA_SIZE = 16;
        /// <summary>
        /// 512 keys of 8 bytes each, so 4096.
        /// </summary>
        public const int BUFFER_SIZE = KEY_SIZE * 512;
        public const string POISON_PILL_ID_VALUE = "0";
        public const long REDIS_START = 0;
        public const long REDIS_STOP = REDIS_START + 19999;
        public const int DOMAIN_STATS_SEND_TIME = 30 * 60 * 1000;
    }
}
