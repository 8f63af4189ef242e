/*
 * Deletes migration history, either every row or only the rows of the given user ids. The domain
 * is passed through to the base query helper.
 */
using mireza.Common;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System.Collections.Generic;

namespace PoweredBy.DataAccess.Repositories
{
    public class MigrationHistoryRepository : BaseQueryRepository, IMigrationHistoryRepository
    {
        public MigrationHistoryRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) : base(connectionFactory, retryExecuter) { }

        public void ClearHistory(string domain, List<string> ids = null)
        {
            string query = @"IF OBJECT_ID(N'[dbo].[migrationhistory]', N'U') IS NOT NULL DELETE FROM [dbo].[migrationhistory]";

            // A null list and an empty list are treated the same, and both delete the whole table
            // rather than nothing.
            if (ids != null && ids.Count > 0)
            {
                // The filter is appended to the DELETE, which is the statement guarded by the IF,
                // so the existence check still applies. For ids ["a","b"], only rows whose UserId
                // is a or b are removed.
                query += " WHERE [UserId] in @userIds";

                base.ExecuteQuery(query, domain, new { userIds = ids });
            }
            else
            {
                base.ExecuteQuery(query, domain);
            }
        }
    }
}
