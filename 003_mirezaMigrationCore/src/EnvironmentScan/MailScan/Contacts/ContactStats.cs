/*
 * Totals across all users for a contact scan, built by ContactStatsAggregator.OverallStats.
 */
namespace mireza.Migration.Core.EnvironmentScan.MailScan.Contacts
{
    public class ContactStats
    {
        public long TotalContacts { get; set; }

        public long TotalWithPicture { get; set; }

        public long TotalWithAttachment { get; set; }

        public long TotalErrors { get; set; }
    }
}
