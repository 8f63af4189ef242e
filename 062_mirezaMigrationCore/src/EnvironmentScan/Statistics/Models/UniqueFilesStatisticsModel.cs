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

        /// <summary>
        /// The table BuildQuery reads, in the unique file store: one row per distinct file
        /// (FileScanStatistics.AddUniqueFile writes it beside UniqueFileEntity).
        /// </summary>
        public const string CreateTableQuery = "CREATE TABLE IF NOT EXISTS uniquefiles (id TEXT NOT NULL PRIMARY KEY, size INTEGER NOT NULL DEFAULT 0)";

        /// <summary>A file already counted keeps its first row.</summary>
        public const string InsertQuery = "INSERT OR IGNORE INTO uniquefiles (id, size) VALUES (@id, @size)";

        public const string ClearQuery = "DELETE FROM uniquefiles";

        public static UniqueFilesStatisticsModel BuildFromDictionary(Dictionary<string, object> values)
        {
            var result = EnvironmentStatisticsHelper.BuildFromDictionary<UniqueFilesStatisticsModel>(values);
            return result;
        }
    }
}
