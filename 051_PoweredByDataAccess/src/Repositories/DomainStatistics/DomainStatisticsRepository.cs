/*
 * Reads per-domain usage and performance statistics from stored procedures, using Dapper to map
 * the rows. Each method names a procedure and targets the database for the given domain. The
 * methods that manage their own connection open it, call ChangeDataBase, and query only when that
 * call returns true. Otherwise they return an empty default object or list instead of failing. The
 * other methods pass the procedure name, domain and parameters to helpers inherited from the base
 * repository.
 */
using Dapper;
using PoweredBy.DataAccess.Models.DomainStatistics;
using PoweredBy.DataAccess.Repositories.Interfaces;
using mireza.Common;
using mireza.Migration.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace PoweredBy.DataAccess.Repositories.DomainStatistics
{
    public partial class DomainStatisticsRepository : BaseDomainStatisticsRepository, IDomainStatisticsRepository
    {
        /// <summary>
        /// Each name is used both as the command text with CommandType.StoredProcedure and as the
        /// label passed to OpenConnection.
        /// </summary>
        private const string GET_USER_DOMAIN_STATISTICS_SP = "GetUserDomainStatistics";
        private const string GET_USERS_DOMAIN_STATISTICS_SP = "GetUsersDomainStatistics";
        private const string GET_USERS_DOMAIN_STATISTICS_FULL_SP = "GetUsersDomainStatisticsFull";
        private const string GET_PROJECT_STATISTICS_DETAILS_SP = "GetProjectStatisticsDetails";
        private const string GET_PROJECT_STATISTICS_OVER_TIME_SP = "GetProjectStatisticsOverTime";
        private const string GET_PROJECT_PERFORMANCE_STATISTICS_SP = "GetProjectPerformanceStatistics";
        private const string GET_PROJECT_AGGREGATED_PERFORMANCE_STATISTICS_SP = "GetProjectAggregatedPerformanceStatistics";
        private const string GET_PROJECT_LEVEL_REPORT_SP = "GetProjectLevelReport";

        public DomainStatisticsRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
            : base(connectionFactory, retryExecuter)
        {
        }

        /// <summary>
        /// Returns one page of per-user statistics. The defaults sort by UserId in ascending order,
        /// and filter may be null.
        /// </summary>
        public UsersDomainStatisticsModel Get(string domain, int pageSize, int pageNumber, string filter = null, string sortColumn = "UserId", string sortDirection = "ASC")
        {
            var result = new UsersDomainStatisticsModel();

            using (var connection = this._connectionFactory.CreateConnection())
            {
                this.OpenConnection(connection, GET_USERS_DOMAIN_STATISTICS_SP);
                // When the switch to the domain's database fails, the new model is returned
                // untouched, with the default TotalCount and Items as the model constructs them.
                if (this.ChangeDataBase(connection, domain))
                {
                    // Dapper turns the anonymous object's property names into the procedure's
                    // parameter names, so they must match the procedure's parameters exactly.
                    using (var readers = connection.QueryMultiple(GET_USERS_DOMAIN_STATISTICS_SP, new { pageSize, pageNumber, sortColumn, sortDirection, filter }, commandType: CommandType.StoredProcedure))
                    {
                        // Untyped Read yields dynamic rows, so the column names below are resolved
                        // only at run time.
                        var rows = readers.Read().ToList();
                        if (rows.Count > 0)
                        {
                            // The total is taken from the first row's TotalItems column, so the
                            // procedure must repeat the unpaged total on every row. For example,
                            // page 2 of size 10 over 35 users returns 10 rows, each carrying
                            // TotalItems = 35.
                            result.TotalCount = rows.First().TotalItems;
                            result.Items = rows.Select(s => new UserDomainStatisticsEntry
                            {
                                UserId = s.UserId,
                                Size = s.Size,
                                Count = s.Count,
                                Duration = s.Duration
                            }).ToList();
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same mapping as Get but with no parameters and no paging, so TotalCount is never set
        /// here.
        /// </summary>
        public UsersDomainStatisticsModel GetUsersDomainStatisticsFull(string domain)
        {
            var result = new UsersDomainStatisticsModel();

            using (var connection = this._connectionFactory.CreateConnection())
            {
                this.OpenConnection(connection, GET_USERS_DOMAIN_STATISTICS_FULL_SP);

                if (this.ChangeDataBase(connection, domain))
                {
                    using (var readers = connection.QueryMultiple(GET_USERS_DOMAIN_STATISTICS_FULL_SP, commandType: CommandType.StoredProcedure))
                    {
                        var rows = readers.Read().ToList();
                        if (rows.Count > 0)
                        {
                            result.Items = rows.Select(s => new UserDomainStatisticsEntry
                            {
                                UserId = s.UserId,
                                Size = s.Size,
                                Count = s.Count,
                                Duration = s.Duration
                            }).ToList();
                        }
                    }
                }
            }

            return result;
        }

        public List<DetailsUserDomainStatisticsEntry> GetDetails(string domain, string userId)
        {
            // The procedure receives only userId; the domain selects the database through the base
            // helper.
            return ExecuteListQueryInternal<DetailsUserDomainStatisticsEntry>(GET_USER_DOMAIN_STATISTICS_SP, domain, new { userId }, CommandType.StoredProcedure).ToList();
        }

        public ProjectDomainStatisticsEntry GetProjectDetails(string domain)
        {
            // Statistics starts as an empty list so callers never get null when the domain switch
            // fails.
            var result = new ProjectDomainStatisticsEntry
            {
                Statistics = new List<ProjectStatisticsByItemTypeEntry>()
            };

            using (var connection = this._connectionFactory.CreateConnection())
            {
                this.OpenConnection(connection, GET_PROJECT_STATISTICS_DETAILS_SP);
                if (this.ChangeDataBase(connection, domain))
                {
                    using (var readers = connection.QueryMultiple(GET_PROJECT_STATISTICS_DETAILS_SP, commandType: CommandType.StoredProcedure))
                    {
                        // Result sets must be read in the order the procedure emits them. Single
                        // throws unless the first set has exactly one row, so the total duration
                        // must come first.
                        result.Duration = readers.Read<long>().Single();
                        result.Statistics = readers.Read<ProjectStatisticsByItemTypeEntry>().ToList();
                    };
                }
            }
            return result;
        }

        public List<ProjectDomainStatisticsOverTime> GetStatsOverTime(string domain)
        {
            var result = new List<ProjectDomainStatisticsOverTime>();
            using (var connection = this._connectionFactory.CreateConnection())
            {
                this.OpenConnection(connection, GET_PROJECT_STATISTICS_OVER_TIME_SP);
                if (this.ChangeDataBase(connection, domain))
                {
                    {
                        // Query is used rather than QueryMultiple because only one result set is
                        // read. If the domain switch fails, the empty list created above is
                        // returned.
                        result = connection.Query<ProjectDomainStatisticsOverTime>(GET_PROJECT_STATISTICS_OVER_TIME_SP, commandType: CommandType.StoredProcedure).ToList();
                    };
                }
            }
            return result;
        }

        /// <summary>
        /// The seconds value is passed unchanged to the procedure as the length of the window to
        /// report on.
        /// </summary>
        public ProjectDomainPerformanceStatistics GetPerformanceStatsForDateRange(string domain, int seconds)
        {
            var result = ExecuteSingleQueryInternal<ProjectDomainPerformanceStatistics>(GET_PROJECT_PERFORMANCE_STATISTICS_SP, domain, new { seconds }, CommandType.StoredProcedure);
            // A null from the helper becomes an empty statistics object, so callers never receive
            // null.
            if (result == null)
            {
                result = new ProjectDomainPerformanceStatistics();
            }
            return result;
        }

        public List<ProjectDomainAggregatedPerformanceStatistics> GetAggregatedPerformanceStats(string domain)
        {
            var result = ExecuteListQueryInternal<ProjectDomainAggregatedPerformanceStatistics>(GET_PROJECT_AGGREGATED_PERFORMANCE_STATISTICS_SP, domain, null, CommandType.StoredProcedure);
            // A null from the helper is replaced with an empty list; otherwise the sequence is
            // copied into a new list.
            if (result == null)
            {
                return new List<ProjectDomainAggregatedPerformanceStatistics>();
            }

            return result.ToList();
        }

        public IEnumerable<ProjectLevelReportEntry> GetProjectLevelReport(Guid projectId)
        {
            // Unlike the other queries, no domain is passed here; the project id is the
            // procedure's only parameter.
            return GetList<ProjectLevelReportEntry>(GET_PROJECT_LEVEL_REPORT_SP, new { projectId });
        }
    }
}
