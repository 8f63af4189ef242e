using System;
using mireza.Common;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.PostgreRepositories;

public abstract class BaseDomainStatisticsRepositoryPostgre : BaseQueryRepositoryPostgre
{
    /// <summary>
    /// Base class for domain statistics repository that handles common database 
    /// operations for retrieving and managing statistics for a specific domain.
    /// </summary>
    protected BaseDomainStatisticsRepositoryPostgre(IConnectionFactory connectionFactory,
        IRetryExecuter retryExecuter) : base(connectionFactory, retryExecuter)
    {
    }

    /// <summary>
    /// Retrieves the database name for domain statistics.
    /// </summary>
    /// <param name="domainName">The name of the domain.</param>
    /// <returns>A string containing the database name for the statistics 
    /// associated with the provided domain name.</returns>
    public static string GetDomainStatsDatabaseName(string domainName)
    {
        return $"{domainName?.ToLowerInvariant()}-statistics";
    }
}
