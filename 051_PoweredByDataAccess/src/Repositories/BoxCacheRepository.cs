/*
 * Empties the BoxOAuthCache table in the database named by the domain. The OBJECT_ID check skips
 * the delete when that table is absent, and nothing runs when the database cannot be selected.
 */
using mireza.Common;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.Repositories
{
	public class BoxCacheRepository : BaseQueryRepository, IBoxCacheRepository
	{
		public BoxCacheRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
			: base(connectionFactory, retryExecuter)
		{
		}

		public void ClearCache(string domain)
		{
			ExecuteQuery("IF OBJECT_ID(N'[dbo].[BoxOAuthCache]', N'U') IS NOT NULL  DELETE FROM [dbo].[BoxOAuthCache]", domain);
		}
	}
}
