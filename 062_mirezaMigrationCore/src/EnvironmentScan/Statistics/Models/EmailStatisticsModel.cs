/*
 * Sums the mail scan totals for one migration request from the emailscan_statistics table, which
 * holds a row per scanned mailbox. BuildQuery reads the request's rows, InsertQuery writes or
 * replaces one row by id, ClearQuery empties the table, and BuildFromDictionary turns a result row
 * into the model.
 */
using System.Collections.Generic;

namespace mireza.Migration.Core.EnvironmentScan.Statistics.Models
{
    public class EmailStatisticsModel
    {
        public EmailStatisticsModel() { }
        public long TotalEmails { get; set; }
        public long TotalSizeBytes { get; set; }

        /// <summary>
        /// Both sums are wrapped in IFNULL, so a request with no rows reads as 0 rather than null;
        /// the aliases come from nameof and so match the property names.
        /// </summary>
        public static string BuildQuery()
        {
            return "SELECT CAST(IFNULL(sum(bytesize), 0) AS DECIMAL(32,2)) AS " +
                   $"{nameof(TotalSizeBytes)}, IFNULL(sum(emailscan_statistics.totalemails), 0) " +
                   $"AS {nameof(TotalEmails)} FROM emailscan_statistics where migrationRequestSourceAppsId = @{nameof(ParameterValues.RequestId)}";
        }

        /// <summary>
        /// The table BuildQuery reads, in the mail statistics store: one row per scanned mailbox
        /// (EmailStatsAggregator.Append writes it beside EmailScanStatisticsEntity).
        /// </summary>
        public const string CreateTableQuery = "CREATE TABLE IF NOT EXISTS emailscan_statistics (id TEXT NOT NULL PRIMARY KEY, " +
            "migrationRequestSourceAppsId TEXT, totalemails INTEGER NOT NULL DEFAULT 0, bytesize INTEGER NOT NULL DEFAULT 0)";

        /// <summary>
        /// An existing id is replaced, so saving the same mailbox twice keeps one row and does not
        /// double the totals.
        /// </summary>
        public const string InsertQuery = "INSERT OR REPLACE INTO emailscan_statistics (id, migrationRequestSourceAppsId, totalemails, bytesize) " +
            "VALUES (@id, @RequestId, @totalemails, @bytesize)";

        /// <summary>
        /// Deletes the rows of every request, not just the one BuildQuery filters on.
        /// </summary>
        public const string ClearQuery = "DELETE FROM emailscan_statistics";

        public static EmailStatisticsModel BuildFromDictionary(Dictionary<string, object> values)
        {
            return EnvironmentStatisticsHelper.BuildFromDictionary<EmailStatisticsModel>(values);
        }
    }
}
