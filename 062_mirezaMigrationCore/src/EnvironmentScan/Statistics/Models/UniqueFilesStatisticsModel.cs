using System.Collections.Generic;

namespace mireza.Migration.Core.EnvironmentScan.Statistics.Models
{
    public class UniqueFilesStatisticsModel
    {
        public UniqueFilesStatisticsModel() { }

        public long Count { get; set; }

        public long Size { get; set; }

        public static string BuildQuery()
        {
            // No request filter here, so this sums every row in uniquefiles; with no rows the sum
            // is null while the count is 0.
            return "SELECT COUNT(*) AS Count, sum(size) as Size FROM uniquefiles ";
        }

        public static UniqueFilesStatisticsModel BuildFromDictionary(Dictionary<string, object> values)
        {
            var result = EnvironmentStatisticsHelper.BuildFromDictionary<UniqueFilesStatisticsModel>(values);
            return result;
        }
    }
}
