/*
 * Turns raw per-item statistics for one domain into per-user, per-time-bucket and per-minute
 * performance aggregates, and merges each set into that domain's statistics database through a
 * PostgreSQL function that takes an array of a composite type. The merges run in the order user,
 * time, performance. The time aggregation reads the stored date range first, so the bucket size
 * (minute, hour or day) depends on how much history is already stored. The read side returns the
 * rows not yet sent to the portal. For time rows it splits them into settled and still-changing
 * lists, and a pair of update methods records the last send date once data has gone out.
 */
using mireza.Common;
using mireza.Migration.Core.MigrationStats;
using Dapper;
using PoweredBy.DataAccess.Models.DomainStatistics;
using PoweredBy.DataAccess.Models.Postgre;
using PoweredBy.DataAccess.Repositories.Interfaces;
using Npgsql;

namespace PoweredBy.DataAccess.PostgreRepositories.DomainStatistics
{
    public class StatisticsAggregatorRepositoryPostgre : BaseDomainStatisticsRepositoryPostgre, IStatisticsAggregatorRepository
    {
        #region Constants

        private const string MERGE_USER_SP = "MergeUserAggregateStatistics";
        private const string MERGE_LINK_PARSER_SP = "MergeUserLinkParserStatistics";
        private const string MERGE_TIME_SP = "MergeTimeAggregateStatistics";
        private const string MERGE_PERFORMANCE_SP = "MergeRollingPerformanceStatistics";
        private const string GET_DATE_RANGE_SP = "GetTimeAggregateStatisticsDateRange";
        private const string GET_USER_STATISTICS_FOR_PORTAL_SP = "GetUserStatisticsForPortal";
        private const string GET_TIME_AGGREGATE_STATISTICS_BY_INTERVAL_SP = "GetTimeAggregateStatisticsByInterval";
        private const string UPDATE_TIME_AGGREGATE_STATISTICS_LAST_SEND_DATE_SP = "UpdateTimeAggregateStatisticsLastSendDate";
        private const string UPDATE_USER_AGGREGATE_STATISTICS_LAST_SEND_DATE_SP = "UpdateUserAggregateStatisticsLastSendDate";
        private const string GET_TIME_AGGREGATE_STATISTICS_SINCE_LAST_SEND_DATE_SP = "GetTimeAggregateStatisticsSinceLastSentToPortal";
        private const string GET_USER_AGGREGATE_STATISTICS_SINCE_LAST_SEND_DATE_SP = "GetUserAggregateStatisticsSinceLastSentToPortal";

        #endregion

        #region Constructor

        public StatisticsAggregatorRepositoryPostgre(IConnectionFactory connectionFactory,
            IRetryExecuter retryExecuter) : base(connectionFactory, retryExecuter)
        {

        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Validates only the domain. A null or empty list is a silent no-op, so callers can pass
        /// an empty batch without opening any connection.
        /// </summary>
        public void Merge(string domain, List<AggregateStatistics> items)
        {
            ThrowIf.Argument.IsEmpty(domain, nameof(domain));

            if (items is not null && items.Count > 0)
            {
                // Each save builds its own query, opens its own connection and runs under its own
                // retry, so the three merges are separate database calls and not one unit.
                SaveUserStats(domain, items);
                SaveTimeStats(domain, items);
                SavePerformanceStats(domain, items);
            }
        }

        /// <summary>
        /// The threshold is passed as the function's only argument, and the rows come back
        /// unchanged, without local grouping or filtering.
        /// </summary>
        public List<AggregateStatistics> GetUserDataForDomainStatisticsPortal(string domain, DateTime dateTimeThreshold)
        {
            ThrowIf.Argument.IsEmpty(domain, nameof(domain));

            return ExecuteListFunctionInternal<AggregateStatistics>(GET_USER_STATISTICS_FOR_PORTAL_SP, GetDomainStatsDatabaseName(domain), new
            {
                dateTimeThreshold
            }).ToList();
        }

        /// <summary>
        /// Splits the unsent time rows at a cutoff set one bucket before the newest stored date.
        /// The bucket size matches the granularity GetGroupedTimeAggregateStatistics uses for the
        /// same span.
        /// </summary>
        public TimeAggregateStatisticsForPortal GetTimeAggregateStatisticsForPortal(string domain)
        {
            ThrowIf.Argument.IsEmpty(domain, nameof(domain));

            var response = new TimeAggregateStatisticsForPortal();

            // This is the same date-range function used when saving. If it has no min or max, no
            // rows have been stored yet, and the response is returned with its default lists.
            TimeAggregateStatisticsDateRange dateRange = ExecuteSingleFunctionInternal<TimeAggregateStatisticsDateRange>(GET_DATE_RANGE_SP, GetDomainStatsDatabaseName(domain));

            if (!dateRange.MinDate.HasValue || !dateRange.MaxDate.HasValue)
            {
                return response;
            }

            // The unsent rows are only fetched once a date range exists, so an empty store costs
            // one query rather than two.
            var timeStatisticsSinceLastDataSent = GetTimeAggregateStatisticsSinceLastSentToPortal(domain);


            // TimeSpan.Days is the whole-day part only. A span of 23 hours gives 0, a span of 2
            // days 12 hours gives 2, and 7 days 23 hours still gives 7.
            var span = dateRange.MaxDate.Value - dateRange.MinDate.Value;

            DateTime dateUpperBound;
            // The cutoff is the newest date minus one bucket. With a 3-day span the bucket is an
            // hour, so rows at or before MaxDate minus one hour count as static and the last hour
            // is dynamic, since that hour's bucket may still grow on the next merge.
            if (span.Days < 1)
            {
                dateUpperBound = dateRange.MaxDate.Value.AddMinutes(-1);
            }
            else if (span.Days >= 1 && span.Days <= 7)
            {
                dateUpperBound = dateRange.MaxDate.Value.AddHours(-1);
            }
            else
            {
                dateUpperBound = dateRange.MaxDate.Value.AddDays(-1);
            }

            // Static rows have no lower bound here; anything already filtered by the
            // since-last-sent function and at or before the cutoff is included.
            response.StaticItems = timeStatisticsSinceLastDataSent.Where(x => x.DateTime <= dateUpperBound).ToList();
            // Rows dated after DateTime.UtcNow are excluded from both lists. StatDate elsewhere is
            // built as UTC, so the comparison uses UTC as well.
            response.DynamicItems = timeStatisticsSinceLastDataSent.Where(x => x.DateTime > dateUpperBound && x.DateTime <= DateTime.UtcNow).ToList();

            return response;
        }


        /// <summary>
        /// Items is assigned only when rows exist; otherwise the response keeps whatever default
        /// its constructor sets.
        /// </summary>
        public UserAggregateStatisticsForPortal GetUserAggregateStatisticsForPortal(string domain)
        {
            ThrowIf.Argument.IsEmpty(domain, nameof(domain));

            var response = new UserAggregateStatisticsForPortal();

            var userStatisticsSinceLastDataSent = GetUserAggregateStatisticsSinceLastSentToPortal(domain);

            if (userStatisticsSinceLastDataSent.Any())
            {
                response.Items = userStatisticsSinceLastDataSent;
            }

            return response;
        }

        /// <summary>
        /// Sends the date as the function's single named argument to the domain database, with no
        /// batching or per-row keys.
        /// </summary>
        public void UpdateTimeAggregateStatisticsLastSendDate(string domain, DateTime date)
        {
            ThrowIf.Argument.IsEmpty(domain, nameof(domain));
            ExecuteFunction(UPDATE_TIME_AGGREGATE_STATISTICS_LAST_SEND_DATE_SP, GetDomainStatsDatabaseName(domain), new
            {
                date
            });
        }

        /// <summary>
        /// Both the domain and the user id list must be non-empty. The date may be null and is
        /// passed through as null.
        /// </summary>
        public void UpdateUserAggregateStatisticsLastSendDate(string domain, List<string> userIds, DateTime? date)
        {
            ThrowIf.Argument.IsEmpty(domain, nameof(domain));
            ThrowIf.Argument.IsEmpty(userIds, nameof(userIds));

            // Each id is wrapped in ArrayStringPostgre so the list can be sent as an array
            // parameter rather than as separate values.
            IEnumerable<ArrayStringPostgre> items = userIds.Select(x => new ArrayStringPostgre { Id = x });

            string? connectionString = GetConnectionStringForDatabase(GetDomainStatsDatabaseName(domain));
            var parameters = new
            {
                p_items = items.ToArray(),
                p_date = date
            };
            // The query text is built once, outside the retry, so each retry attempt reuses the
            // same text and parameter object.
            string query = QueryToExecuteFunction(UPDATE_USER_AGGREGATE_STATISTICS_LAST_SEND_DATE_SP, parameters);
            // The data source is requested with the ArrayStringPostgre type and the "Array" name,
            // which ties the array element type to this connection's data source.
            _retryExecuter.Execute(() =>
            {
                using NpgsqlConnection connection = NpgsqlDataSourceCache.GetDataSource<ArrayStringPostgre>(
                        connectionString,
                        "Array")
                    .OpenConnection();
                connection.Execute(query, parameters);
            }, UPDATE_USER_AGGREGATE_STATISTICS_LAST_SEND_DATE_SP);
        }

        /// <summary>
        /// Aggregates by user and item type before merging. For example, three rows for one user
        /// and type with sizes 10, 20 and 30 become one row with Count 3 and Size 60.
        /// </summary>
        private void SaveUserStats(string domain, List<AggregateStatistics> items)
        {
            List<UserAggregateStatistics> userAggregateStatistics = items.GroupBy(b => new { b.UserId, b.ItemType })
                .Select(b => new UserAggregateStatistics
                {
                    UserId = b.Key.UserId,
                    ItemType = b.Key.ItemType,
                    Count = b.Count(),
                    Size = b.Sum(c => c.Size)
                })
                .ToList();

            // The connection string is resolved from the domain's database name before the retry
            // starts, so lookup failures are not retried.
            string? connectionString = GetConnectionStringForDatabase(GetDomainStatsDatabaseName(domain));
            var parameters = new
            {
                p_Items = userAggregateStatistics.ToArray()
            };
            // The function name and the anonymous object's property name p_Items shape the
            // generated call, so renaming that property changes the argument name sent to the
            // function.
            string query = QueryToExecuteFunction(MERGE_USER_SP, parameters);
            _retryExecuter.Execute(() =>
            {
                using NpgsqlConnection dbConnection = NpgsqlDataSourceCache.GetDataSource<UserAggregateStatistics>(
                        connectionString,
                        "UserAggregateStatisticsType")
                    .OpenConnection();
                dbConnection.Execute(query, parameters);
            }, MERGE_USER_SP);
        }

        /// <summary>
        /// Unlike the other merges, this one is public and writes items as given, with no grouping,
        /// keyed by a configuration id that must not be empty.
        /// </summary>
        public void MergeLinkParserStats(string domain, Guid configurationId, List<UserLinkParserStatisticsEntry> items)
        {
            ThrowIf.Argument.IsEmpty(domain, nameof(domain));
            ThrowIf.Argument.IsEmpty(configurationId, nameof(configurationId));

            // A null list becomes an empty array, so the merge function is still called, with zero
            // items.
            List<UserLinkParserStatisticsEntry> safeItems = items ?? new List<UserLinkParserStatisticsEntry>();

            string? connectionString = GetConnectionStringForDatabase(GetDomainStatsDatabaseName(domain));
            var parameters = new
            {
                ConfigurationId = configurationId,
                Items = safeItems.ToArray()
            };
            // The call text is written by hand with named-argument notation. The @ placeholders
            // must match the ConfigurationId and Items property names of the parameter object
            // above.
            string query = $"SELECT \"{MERGE_LINK_PARSER_SP}\"(\"p_ConfigurationId\" => @ConfigurationId, \"p_Items\" => @Items);";

            _retryExecuter.Execute(() =>
            {
                using NpgsqlConnection dbConnection = NpgsqlDataSourceCache.GetDataSource<UserLinkParserStatisticsEntry>(
                        connectionString,
                        "UserLinkParserStatisticsType")
                    .OpenConnection();
                dbConnection.Execute(query, parameters);
            }, MERGE_LINK_PARSER_SP);
        }

        /// <summary>
        /// The bucket size is chosen by reading the stored date range before this merge writes
        /// anything, so the new batch does not affect its own granularity.
        /// </summary>
        private void SaveTimeStats(string domain, List<AggregateStatistics> items)
        {
            List<TimeAggregateStatistics> timeAggregateStatistics = GetGroupedTimeAggregateStatistics(items, domain);


            string? connectionString = GetConnectionStringForDatabase(GetDomainStatsDatabaseName(domain));
            var parameters = new
            {
                p_Items = timeAggregateStatistics.ToArray()
            };
            string query = QueryToExecuteFunction(MERGE_TIME_SP, parameters);
            _retryExecuter.Execute(() =>
            {
                using NpgsqlConnection dbConnection = NpgsqlDataSourceCache.GetDataSource<TimeAggregateStatistics>(
                        connectionString,
                        "TimeAggregateStatisticsType")
                    .OpenConnection();
                dbConnection.Execute(query, parameters);
            }, MERGE_TIME_SP);
        }

        /// <summary>
        /// Buckets by minute across all users and item types, ignoring ItemType, so one row per
        /// distinct minute is merged.
        /// </summary>
        private void SavePerformanceStats(string domain, List<AggregateStatistics> items)
        {
            List<RollingPerformanceStatistics> rollingPerformanceStatistics = items.GroupBy(b => new { b.Year, b.Month, b.Day, b.Hour, b.Minute })
                .Select(b => new RollingPerformanceStatistics
                {
                    StatDate = new DateTime(b.Key.Year, b.Key.Month, b.Key.Day, b.Key.Hour, b.Key.Minute, 0, DateTimeKind.Utc),
                    Count = b.Count(),
                    Size = b.Sum(c => c.Size)
                })
                .ToList();

            string? connectionString = GetConnectionStringForDatabase(GetDomainStatsDatabaseName(domain));
            var parameters = new
            {
                p_Items = rollingPerformanceStatistics.ToArray()
            };
            string query = QueryToExecuteFunction(MERGE_PERFORMANCE_SP, parameters);
            _retryExecuter.Execute(() =>
            {
                using NpgsqlConnection database = NpgsqlDataSourceCache.GetDataSource<RollingPerformanceStatistics>(
                        connectionString,
                        "RollingPerformanceStatisticsType")
                    .OpenConnection();
                database.Execute(query, parameters);
            }, MERGE_PERFORMANCE_SP);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns one row per item type and time bucket. Finer fields dropped by a coarser bucket
        /// are set to 0, so an hourly row always has Minute 0 and a daily row has Hour and Minute
        /// 0.
        /// </summary>
        private List<TimeAggregateStatistics> GetGroupedTimeAggregateStatistics(List<AggregateStatistics> items, string domain)
        {
            List<TimeAggregateStatistics> timeAggregateStatistics = new();


            // Issues a separate database call to the same function
            // GetTimeAggregateStatisticsForPortal uses, so saving and reading apply the same span
            // rule.
            TimeAggregateStatisticsDateRange dateRange = ExecuteSingleFunctionInternal<TimeAggregateStatisticsDateRange>(GET_DATE_RANGE_SP, GetDomainStatsDatabaseName(domain));


            // With no stored range (an empty store), the else branch falls back to minute
            // grouping, the same as for a span under one day.
            if (dateRange.MinDate.HasValue && dateRange.MaxDate.HasValue)
            {
                // Spans of 0 whole days group by minute, 1 to 7 whole days by hour, and 8 or more
                // by day. For example, a span of 10 days 3 hours stores this batch as daily rows.
                var span = dateRange.MaxDate.Value - dateRange.MinDate.Value;

                //return data grouped for minute
                if (span.Days < 1)
                {
                    timeAggregateStatistics = items.GroupBy(b => new { b.ItemType, b.Year, b.Month, b.Day, b.Hour, b.Minute })
                        .Select(b => new TimeAggregateStatistics
                        {
                            ItemType = b.Key.ItemType,
                            Year = b.Key.Year,
                            Month = b.Key.Month,
                            Day = b.Key.Day,
                            Hour = b.Key.Hour,
                            Minute = b.Key.Minute,
                            Count = b.Count(),
                            Size = b.Sum(c => c.Size)
                        })
                        .ToList();
                }
                else if (span.Days >= 1 && span.Days <= 7)//return data grouped for hour
                {
                    timeAggregateStatistics = items.GroupBy(b => new { b.ItemType, b.Year, b.Month, b.Day, b.Hour })
                        .Select(b => new TimeAggregateStatistics
                        {
                            ItemType = b.Key.ItemType,
                            Year = b.Key.Year,
                            Month = b.Key.Month,
                            Day = b.Key.Day,
                            Hour = b.Key.Hour,
                            Minute = 0,
                            Count = b.Count(),
                            Size = b.Sum(c => c.Size)
                        })
                        .ToList();
                }
                else//return data grouped for day
                {
                    timeAggregateStatistics = items.GroupBy(b => new { b.ItemType, b.Year, b.Month, b.Day })
                        .Select(b => new TimeAggregateStatistics
                        {
                            ItemType = b.Key.ItemType,
                            Year = b.Key.Year,
                            Month = b.Key.Month,
                            Day = b.Key.Day,
                            Hour = 0,
                            Minute = 0,
                            Count = b.Count(),
                            Size = b.Sum(c => c.Size)
                        })
                        .ToList();
                }
            }
            else
            {
                //return data grouped for minute
                timeAggregateStatistics = items.GroupBy(b => new { b.ItemType, b.Year, b.Month, b.Day, b.Hour, b.Minute })
                        .Select(b => new TimeAggregateStatistics
                        {
                            ItemType = b.Key.ItemType,
                            Year = b.Key.Year,
                            Month = b.Key.Month,
                            Day = b.Key.Day,
                            Hour = b.Key.Hour,
                            Minute = b.Key.Minute,
                            Count = b.Count(),
                            Size = b.Sum(c => c.Size)
                        })
                        .ToList();
            }

            // An empty input list yields an empty result in every branch, since GroupBy produces
            // no groups.
            return timeAggregateStatistics;
        }

        /// <summary>
        /// Private because only the portal split above consumes it; the function decides which rows
        /// count as unsent.
        /// </summary>
        private List<TimeAggregateStatistics> GetTimeAggregateStatisticsSinceLastSentToPortal(string domain)
        {
            return ExecuteListFunctionInternal<TimeAggregateStatistics>(GET_TIME_AGGREGATE_STATISTICS_SINCE_LAST_SEND_DATE_SP, GetDomainStatsDatabaseName(domain)).ToList();
        }

        /// <summary>
        /// Public counterpart for user rows, returned as a concrete list so callers can test Any
        /// and assign it directly.
        /// </summary>
        public List<UserAggregateStatistics> GetUserAggregateStatisticsSinceLastSentToPortal(string domain)
        {
            return ExecuteListFunctionInternal<UserAggregateStatistics>(GET_USER_AGGREGATE_STATISTICS_SINCE_LAST_SEND_DATE_SP, GetDomainStatsDatabaseName(domain)).ToList();
        }
        #endregion

    }
}
