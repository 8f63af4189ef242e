/*
 * Stores a user's migration duration for a domain through an insert-or-update procedure, after
 * clamping negative durations to zero.
 */
using System.Data;
using mireza.Common;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.Repositories.DomainStatistics
{
    public class UserMigrationTimeRepository : BaseDomainStatisticsRepository, IUserMigrationTimeRepository
    {
        private const string INSERT_OR_UPDATE_SP = "InsertOrUpdateUserMigrationTime";

        public UserMigrationTimeRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) : base(connectionFactory, retryExecuter) { }

        public void Insert(string domain, string userId, long duration)
        {
            // A negative duration, for example -5, is sent as 0, so the procedure never receives a
            // value below zero.
            if (duration < 0)
                duration = 0;
            ExecuteQuery(INSERT_OR_UPDATE_SP, domain, new
            {
                @UserId = userId,
                @Duration = duration
            }, commandType: CommandType.StoredProcedure);
        }
    }
}
