/*
 * Empties the BoxOAuthCache table of the tenant database named by domain. The PL/pgSQL DO block
 * deletes every row only when that table exists in the public schema, so a database without it is
 * left alone. ExecuteQueryForDatabase lowercases the name and skips databases the factory reports
 * missing.
 */
using System.Text;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.PostgreRepositories
{
    public class BoxCacheRepositoryPostgre : BaseQueryRepositoryPostgre, IBoxCacheRepository
    {
        public BoxCacheRepositoryPostgre(
            IConnectionFactory connectionFactory,
            mireza.Common.IRetryExecuter retryExecuter) 
            : base(connectionFactory, retryExecuter)
        {
        }

        public void ClearCache(string domain)
        {
            var query = new StringBuilder();
            query.AppendLine("DO $$");
            query.AppendLine("BEGIN");
            query.AppendLine("IF EXISTS (SELECT 1 FROM information_schema.tables WHERE table_schema = 'public' AND table_name = 'BoxOAuthCache') THEN");
            query.AppendLine("DELETE FROM \"BoxOAuthCache\";");
            query.AppendLine("END IF;");
            query.AppendLine("END $$;");
            ExecuteQueryForDatabase(query.ToString(), domain);
        }
    }
}
