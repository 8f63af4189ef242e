namespace PoweredBy.MigrationStats.Processor
{
    public static class Constants
    {
        // The size of a key
        public const int KEY_SIZE = 8;
        // The size of a long
        public const int LONG_SIZE = 8;
        // The size of a integer
        public const int INT_SIZE = 4;
        // The initial dictionary size to assign
        public const int INITIAL_DIC_SIZE = 10000;
        // The size of a key and an offset
        public const int DATA_SIZE = 16;
        //the size of our buffer to read from off the file
        public const int BUFFER_SIZE = 4096; 
        //controls how big our batch inserts are
        public const int FLUSH_BATCH_SIZE = 400; 
        //the id value of the poison pill the aggregator sends to signal end of process
        public const string POISON_PILL_ID_VALUE = "0";
        //The number of chumps we process at once before calling mover when we process redis in parallel
        public const int BUCKETS = 1000;
        //Parameters for items returned from Redis
        public const long REDIS_START = 0;
        public const long REDIS_STOP = 199999;
        /// <summary>
        /// In milliseconds; 1800000 ms is thirty minutes.
        /// </summary>
        public const int DOMAIN_STATS_SEND_TIME = 1800000;
    }
}
