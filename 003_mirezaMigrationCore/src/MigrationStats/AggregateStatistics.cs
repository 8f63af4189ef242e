namespace mireza.Migration.Core.MigrationStats
{
    /// <summary>
    /// Statistics for one user and item type, bucketed to a single minute. Count and Size are
    /// totals for that bucket; all date parts are needed together to identify it.
    /// </summary>
    public class AggregateStatistics
    {
        #region Properties

        /// <summary>
        /// Gets or sets User Id
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// Gets or sets Item Type
        /// </summary>
        public int ItemType { get; set; }

        /// <summary>
        /// Gets or sets Year
        /// </summary>
        public int Year { get; set; }

        /// <summary>
        /// Gets or sets Month
        /// </summary>
        public int Month { get; set; }

        /// <summary>
        /// Gets or sets Day
        /// </summary>
        public int Day { get; set; }

        /// <summary>
        /// Gets or sets Hour
        /// </summary>
        public int Hour { get; set; }

        /// <summary>
        /// Gets or sets Minute
        /// </summary>
        public int Minute { get; set; }

        /// <summary>
        /// Gets or sets Count
        /// </summary>
        public long Count { get; set; }

        /// <summary>
        /// Gets or sets Size
        /// </summary>
        public long Size { get; set; }

        #endregion Properties
    }
}
