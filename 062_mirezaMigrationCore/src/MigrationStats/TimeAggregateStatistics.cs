using System;

namespace mireza.Migration.Core.MigrationStats
{
    /// <summary>
    /// Count and size of the items of one type in one time bucket. Parts below the bucket size
    /// (the minute of an hourly bucket, for example) stay 0.
    /// </summary>
    public class TimeAggregateStatistics
    {
        public int ItemType { get; set; }

        public int Year { get; set; }

        public int Month { get; set; }

        public int Day { get; set; }

        public int Hour { get; set; }

        public int Minute { get; set; }

        public long Count { get; set; }

        public long Size { get; set; }

        /// <summary>
        /// Start of the bucket (UTC); a month or day left 0 counts as the first.
        /// </summary>
        public DateTime DateTime => new DateTime(Year, Math.Max(Month, 1), Math.Max(Day, 1), Hour, Minute, 0, DateTimeKind.Utc);
    }

    /// <summary>
    /// Items migrated per minute over all users and types, for the performance graph.
    /// </summary>
    public class RollingPerformanceStatistics
    {
        public DateTime StatDate { get; set; }

        public long Count { get; set; }

        public long Size { get; set; }
    }

    /// <summary>
    /// The first and last time bucket that holds statistics; both are null when none are stored.
    /// </summary>
    public class TimeAggregateStatisticsDateRange
    {
        public DateTime? MinDate { get; set; }

        public DateTime? MaxDate { get; set; }
    }
}
