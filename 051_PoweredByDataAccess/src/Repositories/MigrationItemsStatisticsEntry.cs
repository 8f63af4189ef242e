using PoweredBy.DataAccess.Models;
using System.Collections.Generic;

namespace PoweredBy.DataAccess.Repositories
{
    /// <summary>
    /// Migration items statistics. Number of users, failed users and completed users
    /// </summary>
    public class MigrationItemsStatisticsEntry : BaseMigrationItemsStatisticsEntry
    {
        /// <summary>
        /// Whether the migration is running or finished
        /// </summary>
        public bool MigrationRunning { get; set; }
        /// <summary>
        /// Gets a list of users with their ID's, Emails anbd FullNames
        /// </summary>
        public IList<UserStatisticEntry> Items { get; set; }
        /// <summary>
        /// Gets total amount of users
        /// </summary>
        public int Total { get; set; }
    }
    /// <summary>
    /// Migration items statistics. Number of users, failed users and completed users
    /// </summary>
    public class BaseMigrationItemsStatisticsEntry
    {
        /// <summary>
        /// Count of users whose migration failed; Completed counts users that finished.
        /// </summary>
        public int Failed { get; set; }
        public int Completed { get; set; }
    }
}
