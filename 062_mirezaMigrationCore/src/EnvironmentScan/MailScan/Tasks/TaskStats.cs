/*
 * A snapshot of task totals across all users, built fresh by TaskStatsAggregator.OverallStats.
 * Setting its properties changes only this copy, not the aggregator.
 */
namespace mireza.Migration.Core.EnvironmentScan.MailScan.Tasks
{
    public class TaskStats
    {
        private long totalTasks;
        private long totalComplete;
        private long totalRecurring;
        private long totalWithAttachment;
        /// <summary>
        /// Holds the general error count plus every per-user error message, as summed by the
        /// aggregator.
        /// </summary>
        private long totalErrors;

        public TaskStats()
        {
        }

        public long TotalTasks
        {
            get { return totalTasks; }
            set { totalTasks = value; }
        }

        public long TotalComplete
        {
            get { return totalComplete; }
            set { totalComplete = value; }
        }

        public long TotalRecurring
        {
            get { return totalRecurring; }
            set { totalRecurring = value; }
        }

        public long TotalWithAttachment
        {
            get { return totalWithAttachment; }
            set { totalWithAttachment = value; }
        }

        public long TotalErrors
        {
            get { return totalErrors; }
            set { totalErrors = value; }
        }
    }
}
