using System;

namespace mireza.Migration.Core.EnvironmentScan.MailScan.Email
{
    /// <summary>
    /// Environment-wide totals built fresh on each read of the aggregator's overall stats.
    /// </summary>
    public class EmailStats
    {
        public EmailStats()
        {
        }

        /// <summary>
        /// Copied from configuration, so these record the requested date window, not the dates
        /// actually found.
        /// </summary>
        public DateTime? From { get; set; }

        public DateTime? To { get; set; }

        public long TotalEmails { get; set; }

        public long TotalFolders { get; set; }

        public long TotalSizeBytes { get; set; }

        public long TotalErrors { get; set; }

        /// <summary>Errors that stopped the scan of a whole user (part of TotalErrors).</summary>
        public long TotalUserLevelErrors { get; set; }
    }
}
