/*
 * Records when a domain's migration process starts and ends by calling the SetMigrationTime
 * function in the database for that domain.
 */
using mireza.Common;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;

namespace PoweredBy.DataAccess.PostgreRepositories.DomainStatistics
{
	public class MigrationTimeRepositoryPostgre : BaseDomainStatisticsRepositoryPostgre, IMigrationTimeRepository
	{
		#region Stored Procedure names

		private const string SET_MIGRATION_TIME_SP = "SetMigrationTime";

		#endregion

		public MigrationTimeRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
			: base(connectionFactory, retryExecuter)
		{
		}

		/// <summary>
		/// Insert sends only the start time with a null end, and Update sends only the end with a
		/// null start; both parameters are passed on every call.
		/// </summary>
		public void Insert(string domain, DateTime start)
		{
			ThrowIf.Argument.IsEmpty(domain, nameof(domain));

			ExecuteFunction(SET_MIGRATION_TIME_SP, GetDomainStatsDatabaseName(domain), new { p_process_start = start, p_process_end = (DateTime?)null });
		}

		public void Update(string domain, DateTime end)
		{
			ThrowIf.Argument.IsEmpty(domain, nameof(domain));

			ExecuteFunction(SET_MIGRATION_TIME_SP, GetDomainStatsDatabaseName(domain), new { p_process_start = (DateTime?)null, p_process_end = end });
		}
	}
}
