/*
 * Saves a user's migration duration to a domain's statistics database by running the routine named
 * in INSERT_OR_UPDATE_SP through the base repository.
 */
using mireza.Common;
using Npgsql;

namespace PoweredBy.DataAccess.PostgreRepositories.DomainStatistics;

public class UserMigrationTimeRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) : BaseDomainStatisticsRepositoryPostgre(connectionFactory, retryExecuter), Repositories.Interfaces.IUserMigrationTimeRepository
{
    private const string INSERT_OR_UPDATE_SP = "InsertOrUpdateUserMigrationTime";

    public void Insert(string domain, string userId, long duration)
    {
        // A negative duration is stored as zero. For example, -5 is written as 0.
        if (duration < 0)
        {
            duration = 0;
        }

        // The database name comes from the domain, so each domain's figures go to the database
        // named for that domain.
        ExecuteFunction(INSERT_OR_UPDATE_SP, GetDomainStatsDatabaseName(domain), new
        {
            UserId = userId,
            Duration = duration
        });
    }
}
