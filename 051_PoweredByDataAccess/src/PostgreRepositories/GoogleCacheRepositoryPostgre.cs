/*
 * Empties Google-related tables in a domain. ClearCache removes cached tokens, and
 * ClearDriveMappings removes drive file mappings and document records. Each table gets its own
 * guarded block that deletes every row only if the table exists in the public schema.
 */
using System.Text;
using mireza.Common;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.PostgreRepositories;

public class GoogleCacheRepositoryPostgre: BaseQueryRepositoryPostgre, IGoogleCacheRepository
{
    public GoogleCacheRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
        : base(connectionFactory, retryExecuter)
    {
    }
    public void ClearCache(string domain)
    {
        ExecuteQueryForDatabase(BuildQuery("CachedGoogleToken"), domain);
    }

    public void ClearDriveMappings(string domain)
    {
        ExecuteQueryForDatabase(BuildQuery("InternalDriveFileMapping"), domain);
        ExecuteQueryForDatabase(BuildQuery("InternalDocumentRecord"), domain);
    }

    private string BuildQuery(string tableName)
    {
        var builder = new StringBuilder();

        builder.AppendLine("DO $$");
        builder.AppendLine("BEGIN");
        // The catalogue lookup compares the exact mixed-case name, which matches the quoted
        // identifier used in the DELETE below.
        builder.AppendLine($"IF EXISTS (SELECT 1 FROM information_schema.tables WHERE table_schema = 'public' AND table_name = '{tableName}') THEN");
        builder.AppendLine($"DELETE FROM \"{tableName}\";");
        builder.AppendLine("END IF;");
        builder.AppendLine("END $$;");

        return builder.ToString();
    }
}
