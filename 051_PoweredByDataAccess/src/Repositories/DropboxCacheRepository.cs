/*
 * Empties two Dropbox cache tables, either whole or for one user, by building plain DELETE
 * statements and running them through the base query helper with the given domain.
 */
using mireza.Common;

namespace PoweredBy.DataAccess.Repositories
{
    public class DropboxCacheRepository : 
        BaseQueryRepository, 
        Interfaces.IDropboxCacheRepository
    {
        public DropboxCacheRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) : 
            base(connectionFactory, retryExecuter)
        {
        }

        public void ClearCache(string domain)
        {
            this.ExecuteQuery(this.BuildQuery("DropboxOAuthCache"), domain);
            this.ExecuteQuery(this.BuildQuery("DropboxPKCE"), domain);
        }

        public void ClearCache(string domain, string userId)
        {
            // The user id is sanitised before binding; a null userId sends no parameters, and
            // because BuildQuery then adds no WHERE, both tables are emptied just as in the
            // one-argument overload.
            object parameters = userId != null ? new { UserId = StringUtil.SanitiseUserId(userId) } : null;
            this.ExecuteQuery(this.BuildQuery("DropboxOAuthCache", userId), domain, parameters);
            this.ExecuteQuery(this.BuildQuery("DropboxPKCE", userId), domain, parameters);
        }

        private string BuildQuery(string tableName, string userId = null)
        {
            // OBJECT_ID with type U checks that the user table exists, so a missing table is
            // skipped instead of raising an error; the table name goes into the text directly, and
            // only the fixed names above are passed in.
            string query = $"IF OBJECT_ID(N'[dbo].[{tableName}]', N'U') IS NOT NULL " +
                $" DELETE FROM [dbo].[{tableName}]";

            if (userId != null)
            {
                query += " WHERE UserId = @UserId";
            }

            return query;
        }
    }
}
