using System.Globalization;
using mireza.Migration.Core;
using NLog;

namespace mireza.Migration.Core
{
    public static class ImapConfigurationExtensions
    {
        public static string ToImapFilterString(this Configuration configuration)
        {
            string filter = null;
            if (!configuration.ImapIgnoreSearchDateRange)
            {
                // Widened by one day on each side because IMAP SINCE/BEFORE compare dates only, in
                // the server's time zone; exact filtering happens in IsMessageValid. E.g. 01-Mar
                // to 31-Mar searches SINCE 28-Feb-… BEFORE 01-Apr-….
                // An unset date (DateTime.MinValue / MaxValue) is used as it is, since it cannot be widened.
                var from = configuration.EmailFromDate > DateTime.MinValue.AddDays(1) ? configuration.EmailFromDate.AddDays(-1) : configuration.EmailFromDate;
                var to = configuration.EmailToDate < DateTime.MaxValue.AddDays(-1) ? configuration.EmailToDate.AddDays(1) : configuration.EmailToDate;
                string searchFromDate = from.ToString("dd-MMM-yyyy", new CultureInfo("en-GB"));
                string searchToDate = to.ToString("dd-MMM-yyyy", new CultureInfo("en-GB"));

                filter = $"SINCE {searchFromDate} BEFORE {searchToDate}";
            }
            return filter;
        }
    }
}
