/*
 * Carries the outcome of a mail scan: the overall summary and the per-user records keyed by
 * ItemKey.
 */
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration
{
    public class MailScanResults
    {
        private EmailStats _emailStats;
        /// <summary>
        /// Typed as IDictionary so it can hold the aggregator's concurrent dictionary as the
        /// orchestrator passes it in.
        /// </summary>
        private IDictionary<Guid, UserEmailStats> _userStats;

        public MailScanResults() { }

        public EmailStats Email
        {
            get
            {
                return _emailStats;
            }

            set
            {
                _emailStats = value;
            }
        }

        /// <summary>
        /// Reads zero when no summary has been set.
        /// </summary>
        public long TotalErrors => Email?.TotalErrors ?? 0;

        public IDictionary<Guid, UserEmailStats> UserEmails
        {
            get
            {
                return _userStats;
            }

            set
            {
                _userStats = value;
            }
        }
    }
}
