/*
 * Deletes every row of the internalmatter table in the database named by domain, using a guarded
 * DO block. The DELETE runs only if the table exists in the public schema. The name is lowercased
 * before use, and nothing runs when the factory reports the database missing.
 */
using System.Text;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.PostgreRepositories
{
    public class CentralisedObjectCacheRepositoryPostgre : BaseQueryRepositoryPostgre,
                                                           ICentralisedObjectCacheRepository
    {
        public CentralisedObjectCacheRepositoryPostgre(
            IConnectionFactory connectionFactory,
            mireza.Common.IRetryExecuter retryExecuter)
            : base(connectionFactory, retryExecuter)
        {
        }

        public void ClearVaultMappings(string domain)
        {
            var query = new StringBuilder();
            query.AppendLine("DO $$");
            query.AppendLine("BEGIN");
            query.AppendLine("IF EXISTS (SELECT 1 FROM information_schema.tables WHERE table_schema = 'public' AND table_name = 'internalmatter') THEN");
            query.AppendLine("DELETE FROM \"internalmatter\";");
            query.AppendLine("END IF;");
            query.AppendLine("END $$;");
            ExecuteQueryForDatabase(query.ToString(), domain);
        }
    }
}
