using System.Collections.Generic;

namespace mireza.Migration.Core.EnvironmentScan.Statistics.Models
{
    public class EmailStatisticsModel
    {
        public EmailStatisticsModel() { }
        public long TotalEmails { get; set; }
        public long TotalSizeBytes { get; set; }

        /// <summary>
        /// IFNULL turns the sums of an empty result into 0, so a request with no rows still yields
        /// one row of zeros instead of nulls.
        /// </summary>
        public static string BuildQuery()
        {
            // Column aliases come from nameof so they match the property names that
            // BuildFromDictionary fills.
            return "SELECT CAST(IFNULL(sum(bytesize), 0) AS DECIMAL(32,2)) AS " +
                   $"{nameof(TotalSizeBytes)}, IFNULL(sum(emailscan_statistics.totalemails), 0) " +
                   $"AS {nameof(TotalEmails)} FROM emailscan_statistics where migrationRequestSourceAppsId = @{nameof(ParameterValues.RequestId)}";
        }

        public static EmailStatisticsModel BuildFromDictionary(Dictionary<string, object> values)
        {
            return EnvironmentStatisticsHelper.BuildFromDictionary<EmailStatisticsModel>(values);
        }
    }
}
