/*
 * Deletes a domain's migration history rows, either all of them or only those whose UserId appears
 * in a given list. It first asks, with the domain, whether the MigrationHistory table exists in
 * the public schema, and stops if it does not. The delete itself is a plain statement, with the
 * user ids bound as a single array parameter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using mireza.Common;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.PostgreRepositories;

public class MigrationHistoryRepositoryPostgre : BaseQueryRepositoryPostgre, IMigrationHistoryRepository
{
    private const string MIGRATION_HISTORY_TABLE = "MigrationHistory";

    public MigrationHistoryRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
        : base(connectionFactory, retryExecuter)
    {
    }

    public void ClearHistory(string domain, List<string> ids = null)
    {
        // An empty result reads as false through FirstOrDefault, so the delete is skipped.
        var isTableExists = ExecuteQuery<bool>(BuildIsTableExistsQuery(MIGRATION_HISTORY_TABLE), null, domain).FirstOrDefault();
        
        if (isTableExists)
        {
            var query = BuildQuery(MIGRATION_HISTORY_TABLE, ids);

            // A null list and an empty list both mean no parameters and no WHERE clause, so
            // ClearHistory(domain, new List<string>()) removes every row, just as passing null
            // does.
            object parameters = ids == null || ids.Count == 0 ? null : new { UserIds = ids.ToArray() };

            ExecuteQueryForDatabase(query, domain, parameters);
        }
    }

    private static string BuildIsTableExistsQuery(string tableName)
    {
        return "SELECT EXISTS(SELECT 1 FROM information_schema.tables WHERE table_schema = 'public' AND table_name = '" + tableName + "');";
    }

    private static string BuildQuery(string tableName, List<string> ids)
    {
        var builder = new StringBuilder();
        builder.AppendLine($"DELETE FROM \"{tableName}\"");

        if (ids != null && ids.Count > 0)
        {
            builder.AppendLine("WHERE \"UserId\" = ANY(@UserIds);");
        }
        else
        {
            builder.Append(";");
        }

        return builder.ToString();
    }
}
