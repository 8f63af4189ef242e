/*
 * Records when a domain's migration starts and ends through a single stored procedure. Insert
 * sends only a start date and Update sends only an end date, so each call carries just one of the
 * two values along with the domain.
 */
using System;
using System.Data;
using mireza.Common;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.Repositories.DomainStatistics
{
    public class MigrationTimeRepository : BaseDomainStatisticsRepository, IMigrationTimeRepository
    {
        private const string SET_MIGRATION_TIME_SP = "SetMigrationTime";

        public MigrationTimeRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) : base(connectionFactory, retryExecuter) { }

        public void Insert(string domain, DateTime start)
        {
            ExecuteQuery(SET_MIGRATION_TIME_SP, domain, new
            {
                @StartDate = start
            }, commandType: CommandType.StoredProcedure);
        }

        public void Update(string domain, DateTime end)
        {
            ExecuteQuery(SET_MIGRATION_TIME_SP, domain, new
            {
                @EndDate = end
            }, commandType: CommandType.StoredProcedure);
        }
    }
}
