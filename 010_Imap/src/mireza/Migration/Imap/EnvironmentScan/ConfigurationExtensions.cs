/*
 * Turns the configuration's email date range into the search criteria string that GetEmails passes
 * to the IMAP search, by formatting the from and to dates into a constant template.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using mireza.Migration.Core;

namespace mireza.Migration.Imap.EnvironmentScan
{
    public static class ConfigurationExtensions
    {
        public static string ToImapFilterString(this Configuration configuration)
        {
            return ConfigurationImapDateFilterString(configuration.EmailFromDate, configuration.EmailToDate);
        }

        [SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Extension method")]
        private static string ConfigurationImapDateFilterString(DateTime emailStartDate, DateTime emailEndDate)
            => string.Format(StringConstants.ImapDateFormatRangeFilter, emailStartDate, emailEndDate);
    }
}
