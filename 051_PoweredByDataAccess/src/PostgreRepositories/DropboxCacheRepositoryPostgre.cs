/*
 * Deletes cached rows from a domain's DropboxOAuthCache and DropboxPKCE tables, either every row
 * or only one user's rows. It builds a generated PL/pgSQL block for each table and passes it to
 * ExecuteQueryForDatabase along with the domain. Each block first checks that the table exists, so
 * a domain without these tables is skipped instead of failing.
 */
using System.Text;
using mireza.Common;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.PostgreRepositories;

public class DropboxCacheRepositoryPostgre : BaseQueryRepositoryPostgre, IDropboxCacheRepository
{
    public DropboxCacheRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
        : base(connectionFactory, retryExecuter)
    {
    }

    public void ClearCache(string domain)
    {
        ExecuteQueryForDatabase(BuildQuery("DropboxOAuthCache"), domain);
        ExecuteQueryForDatabase(BuildQuery("DropboxPKCE"), domain);
    }

    public void ClearCache(string domain, string userId)
    {
        ExecuteQueryForDatabase(BuildQuery("DropboxOAuthCache", userId), domain);
        ExecuteQueryForDatabase(BuildQuery("DropboxPKCE", userId), domain);
    }

    private string BuildQuery(string tableName, string userId = null)
    {
        var builder = new StringBuilder();
        builder.AppendLine("DO $$");
        builder.AppendLine("BEGIN");
        builder.AppendLine($"IF EXISTS (SELECT 1 FROM information_schema.tables WHERE table_schema = 'public' AND table_name = '{tableName}') THEN");
        builder.AppendLine($"DELETE FROM \"{tableName}\"");

        // A null or empty userId gives an unfiltered delete, so ClearCache(domain, "") clears
        // whole tables just like ClearCache(domain).
        if (!string.IsNullOrEmpty(userId))
        {
            var sanitizedUserId = StringUtil.SanitiseUserId(userId);
            builder.AppendLine($" WHERE \"UserId\" = '{sanitizedUserId}';");
        }
        else
        {
            // Closes the DELETE with no line break, so the next line reads ";END IF;".
            builder.Append(";");
        }

        builder.AppendLine("END IF;");
        builder.AppendLine("END $$;");

        return builder.ToString();
    }
}
