/*
 * Deletes every row of dbo.internalmatter in the domain's database. The delete is skipped when the
 * table does not exist or the database cannot be selected. The line break and tab in the SQL text
 * are only whitespace.
 */
using mireza.Common;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.Repositories
{
	public class CentralisedObjectCacheRepository : BaseQueryRepository, ICentralisedObjectCacheRepository
	{
		public CentralisedObjectCacheRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
			: base(connectionFactory, retryExecuter)
		{
		}

		public void ClearVaultMappings(string domain)
		{
			ExecuteQuery("IF OBJECT_ID(N'dbo.internalmatter', N'U') IS NOT NULL \r\n\t                                DELETE FROM [dbo].[internalmatter]", domain);
		}
	}
}
