/*
 * Totals across all users for a calendar scan, built by CalendarStatsAggregator.OverallStats.
 */
namespace mireza.Migration.Core.EnvironmentScan.MailScan.Calendar
{
    public class CalendarStats
    {
        public long TotalItems { get; set; }

        public long TotalHistoric { get; set; }

        public long TotalErrors { get; set; }
    }
}
