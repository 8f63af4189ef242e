/*
 * Points queries at a per-domain statistics database by mapping the name callers pass to its
 * lower-case "-statistics" form before switching.
 */
using mireza.Common;
using PoweredBy.DataAccess;
using System.Data;

namespace PoweredBy.DataAccess.Repositories
{
	public abstract class BaseDomainStatisticsRepository : BaseQueryRepository
	{
		protected BaseDomainStatisticsRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) : base(connectionFactory, retryExecuter)
		{
		}

		/// <summary>
		/// Example: "Alpha" becomes "alpha-statistics".
		/// </summary>
		public static string GetDomainStatsDatabaseName(string domainName)
		{
			ThrowIf.Argument.IsEmpty(domainName, "domainName");
			return $"{domainName.ToLower()}-statistics";
		}

		/// <summary>
		/// Callers pass the domain name; only the mapped name is checked for existence and switched
		/// to.
		/// </summary>
		protected override bool ChangeDataBase(IDbConnection connection, string database)
		{
			return base.ChangeDataBase(connection, GetDomainStatsDatabaseName(database));
		}
	}
}
