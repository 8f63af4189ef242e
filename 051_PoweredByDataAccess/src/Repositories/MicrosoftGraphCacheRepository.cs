/*
 * Clears the Microsoft Graph OAuth cache table if it exists. This mirrors the Google cache
 * clearing.
 */
using mireza.Common;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.Repositories
{
    public class MicrosoftGraphCacheRepository : BaseQueryRepository, IMicrosoftGraphCacheRepository
    {
        public MicrosoftGraphCacheRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) : base(connectionFactory, retryExecuter) { }

        public void ClearCache(string domain)
        {
            // The existence check makes the delete a no-op on databases without this table, and
            // the missing WHERE clause removes all rows.
            const string query = @"IF OBJECT_ID(N'[dbo].[MicrosoftGraphOAuthCache]', N'U') IS NOT NULL  DELETE FROM [dbo].[MicrosoftGraphOAuthCache]";

            base.ExecuteQuery(query, domain);
        }
    }
}
