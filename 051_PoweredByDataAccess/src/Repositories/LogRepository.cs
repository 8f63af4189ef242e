/*
 * Deletes log rows for one application through the DeleteLogs stored procedure, using the generic
 * base repository.
 */
using mireza.Common;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.Repositories
{
    public class LogRepository : BaseRepository<LogRowEntry>, ILogRepository
    {
        const string DELETE_SP = "DeleteLogs";

        public LogRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) : base(connectionFactory, retryExecuter) { }

        public void Delete(string applicationName)
        {
            // Only the application name is sent, so the procedure decides which rows match.
            base.Execute(DELETE_SP, new
            {
                ApplicationName = applicationName
            });
        }

    }
}
