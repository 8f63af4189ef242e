/*
 * Empties a domain's MicrosoftGraphOAuthCache table by running a PL/pgSQL block that deletes all
 * of its rows only when the table exists in the public schema.
 */
using System.Text;
using mireza.Common;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.PostgreRepositories;

public class MicrosoftGraphCacheRepositoryPostgre : BaseQueryRepositoryPostgre, IMicrosoftGraphCacheRepository
{
    public MicrosoftGraphCacheRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
        : base(connectionFactory, retryExecuter)
    {
    }

    public void ClearCache(string domain)
    {
        ExecuteQueryForDatabase(BuildQuery("MicrosoftGraphOAuthCache"), domain);
    }

    private string BuildQuery(string tableName)
    {
        var builder = new StringBuilder();

        builder.AppendLine("DO $$");
        builder.AppendLine("BEGIN");
        // Without this check, a domain that lacks the table would make the DELETE fail. With it,
        // clearing that domain does nothing.
        builder.AppendLine($"IF EXISTS (SELECT 1 FROM information_schema.tables WHERE table_schema = 'public' AND table_name = '{tableName}') THEN");
        builder.AppendLine($"DELETE FROM \"{tableName}\";");
        builder.AppendLine("END IF;");
        builder.AppendLine("END $$;");

        return builder.ToString();
    }
}
