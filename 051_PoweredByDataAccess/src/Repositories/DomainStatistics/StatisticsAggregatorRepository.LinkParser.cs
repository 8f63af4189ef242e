using Dapper;
using mireza.Common;
using PoweredBy.DataAccess.Models.DomainStatistics;
using System;
using System.Collections.Generic;
using System.Data;

namespace PoweredBy.DataAccess.Repositories.DomainStatistics
{
    public partial class StatisticsAggregatorRepository
    {
        private const string MERGE_LINK_PARSER_SP = "MergeUserLinkParserStatistics";

        /// <summary>
        /// Merges the users' link parser figures of one configuration into the domain's statistics
        /// database (table type UserLinkParserStatisticsType). When the domain database cannot be
        /// selected nothing is merged.
        /// </summary>
        public void MergeLinkParserStats(string domain, Guid configurationId, List<UserLinkParserStatisticsEntry> items)
        {
            ThrowIf.Argument.IsEmpty(domain, nameof(domain));
            ThrowIf.Argument.IsEmpty(configurationId, nameof(configurationId));

            List<UserLinkParserStatisticsEntry> safeItems = items ?? new List<UserLinkParserStatisticsEntry>();

            _retryExecuter.Execute(() =>
            {
                using (IDbConnection conn = _connectionFactory.CreateConnection())
                {
                    OpenConnection(conn, MERGE_LINK_PARSER_SP);
                    if (ChangeDataBase(conn, domain))
                    {
                        conn.Execute(MERGE_LINK_PARSER_SP,
                            new
                            {
                                ConfigurationId = configurationId,
                                Items = DbHelpers.AsTableValuedParameter(safeItems, "UserLinkParserStatisticsType")
                            },
                            commandType: CommandType.StoredProcedure);
                    }
                }
            }, MERGE_LINK_PARSER_SP, false, false);
        }
    }
}
