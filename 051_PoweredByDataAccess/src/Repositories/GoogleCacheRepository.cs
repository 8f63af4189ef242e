/*
 * Empties the cached token table and the drive mapping tables. Each statement checks that its
 * table exists first, so it does nothing instead of failing on a database without it.
 */
using mireza.Common;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.Repositories
{
    public class GoogleCacheRepository : BaseQueryRepository, IGoogleCacheRepository
    {
        public GoogleCacheRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) : base(connectionFactory, retryExecuter) { }

        public void ClearCache(string domain)
        {
            // The SQL has no WHERE clause, so every cached token row is removed whatever domain is
            // passed.
            const string query = @"IF OBJECT_ID(N'dbo.cachedgoogletoken', N'U') IS NOT NULL 
	                                DELETE FROM [dbo].[cachedgoogletoken]";

            base.ExecuteQuery(query, domain);
        }

        public void ClearDriveMappings(string domain)
        {
            const string query = @"IF OBJECT_ID(N'dbo.internaldrivefilemapping', N'U') IS NOT NULL 
	                                DELETE FROM [dbo].[internaldrivefilemapping]";

            base.ExecuteQuery(query, domain);

            // This runs as a separate, separately guarded statement, so the document record table
            // is cleared even when the mapping table is missing.
            const string query1 = @"IF OBJECT_ID(N'dbo.internaldocumentrecord', N'U') IS NOT NULL 
	                                DELETE FROM [dbo].[internaldocumentrecord]";

            base.ExecuteQuery(query1, domain);
        }
    }
}
