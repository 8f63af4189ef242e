/*
 * Holds a mail scan's overall email statistics and its per-user statistics keyed by a string, both
 * settable and null until assigned.
 */
using System.Collections.Generic;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;

namespace mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration
{
    public class MailScanResults
    {
        private EmailStats email;
        private IDictionary<string, UserEmailStatistics> userEmails;

        public MailScanResults()
        {
        }

        public EmailStats Email
        {
            get { return email; }
            set { email = value; }
        }

        public IDictionary<string, UserEmailStatistics> UserEmails
        {
            get { return userEmails; }
            set { userEmails = value; }
        }

        /// <summary>
        /// Falls back to 0 while Email is unset.
        /// </summary>
        public long TotalErrors => Email?.TotalErrors ?? 0L;
    }
}
