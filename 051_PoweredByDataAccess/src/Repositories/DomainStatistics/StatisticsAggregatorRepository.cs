/*
 * Builds aggregate statistics for a domain and reads them back for a portal. Merge groups the same
 * raw items three ways and sends each grouping to its own merge procedure as a table-valued
 * parameter: by user and item type, by item type and a time bucket, and by minute for performance.
 * The width of the time bucket depends on the domain's stored date range. The portal read splits
 * unsent time rows at a cutoff taken from that same range, using the same thresholds: under one
 * day, one to seven days, and longer. Each save runs on its own connection inside the retry
 * executer and runs its procedure only when switching to the domain's database succeeds.
 */
using mireza.Common;
using mireza.Migration.Core.MigrationStats;
using Dapper;
using PoweredBy.DataAccess.Models.DomainStatistics;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace PoweredBy.DataAccess.Repositories.DomainStatistics
{
    public partial class StatisticsAggregatorRepository : BaseDomainStatisticsRepository, IStatisticsAggregatorRepository
    {
        /// <summary>
        /// The merge procedure names are also passed to OpenConnection and to the retry executer,
        /// alongside the procedure call itself.
        /// </summary>
        private const string MERGE_USER_SP = "MergeUserAggregateStatistics";
        private const string MERGE_TIME_SP = "MergeTimeAggregateStatistics";
        private const string MERGE_PERFORMANCE_SP = "MergeRollingPerformanceStatistics";
        private const string GET_DATE_RANGE_SP = "GetTimeAggregateStatisticsDateRange";
        private const string GET_USER_STATISTICS_FOR_PORTAL_SP = "GetUserStatisticsForPortal";
        private const string GET_TIME_AGGREGATE_STATISTICS_BY_INTERVAL_SP = "GetTimeAggregateStatisticsByInterval";
        private const string UPDATE_TIME_AGGREGATE_STATISTICS_LAST_SEND_DATE_SP = "UpdateTimeAggregateStatisticsLastSendDate";
        private const string UPDATE_USER_AGGREGATE_STATISTICS_LAST_SEND_DATE_SP = "UpdateUserAggregateStatisticsLastSendDate";
        private const string GET_TIME_AGGREGATE_STATISTICS_SINCE_LAST_SEND_DATE_SP = "GetTimeAggregateStatisticsSinceLastSentToPortal";
        private const string GET_USER_AGGREGATE_STATISTICS_SINCE_LAST_SEND_DATE_SP = "GetUserAggregateStatisticsSinceLastSentToPortal";

        public StatisticsAggregatorRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) : base(connectionFactory, retryExecuter) { }

        /// <summary>
        /// A null or empty list writes nothing. The three saves run in order on separate
        /// connections with no transaction around them, so a failure in a later save leaves the
        /// earlier writes in place.
        /// </summary>
        public void Merge(string domain, List<AggregateStatistics> items)
        {
            if (items != null && items.Count > 0)
            {
                SaveUserStats(domain, items);
                SaveTimeStats(domain, items);
                SavePerformanceStats(domain, items);
            }
        }

        public List<AggregateStatistics> GetUserDataForDomainStatisticsPortal(string domain, DateTime dateTimeThreshold)
        {
            return ExecuteListQueryInternal<AggregateStatistics>(GET_USER_STATISTICS_FOR_PORTAL_SP, domain, new
            {
                @Date = dateTimeThreshold
            }, commandType: CommandType.StoredProcedure).ToList();
        }

        /// <summary>
        /// Splits the unsent time rows into StaticItems, which are dated at or before a cutoff, and
        /// DynamicItems, which fall between the cutoff and now. The cutoff is MaxDate minus one
        /// minute, one hour or one day, depending on how wide the stored range is.
        /// </summary>
        public TimeAggregateStatisticsForPortal GetTimeAggregateStatisticsForPortal(string domain)
        {
            TimeAggregateStatisticsForPortal result = new TimeAggregateStatisticsForPortal();
            TimeAggregateStatisticsDateRange dateRange = ExecuteSingleQueryInternal<TimeAggregateStatisticsDateRange>(GET_DATE_RANGE_SP, domain, commandType: CommandType.StoredProcedure);
            // With no stored range, the result comes back as newly constructed, and the unsent
            // rows are never queried.
            if (!dateRange.MinDate.HasValue || !dateRange.MaxDate.HasValue)
            {
                return result;
            }

            List<TimeAggregateStatistics> data = GetTimeAggregateStatisticsSinceLastSentToPortal(domain);
            // TimeSpan.Days truncates to whole days. A range of 23h59m gives 0, and a range of 7
            // days 20 hours gives 7, which still counts as the hourly case.
            int diffDays = (dateRange.MaxDate.Value - dateRange.MinDate.Value).Days;
            DateTime dateUpperBound;

            // The amount subtracted matches the bucket width GetGroupedTimeAggregateStatistics
            // picks for the same range. Example: MinDate 08:00 and MaxDate 15:00 on the same day
            // gives diffDays 0 and a cutoff of 14:59. A row at 14:59 becomes static, and a row at
            // 15:00 becomes dynamic.
            if (diffDays < 1)
            {
                dateUpperBound = dateRange.MaxDate.Value.AddMinutes(-1);
            }
            else if (1 <= diffDays && diffDays <= 7)
            {
                dateUpperBound = dateRange.MaxDate.Value.AddHours(-1);
            }
            else
            {
                dateUpperBound = dateRange.MaxDate.Value.AddDays(-1);
            }

            // The cutoff is inclusive here and exclusive in the dynamic filter, so no row lands in
            // both lists.
            result.StaticItems = data.Where(x => x.DateTime <= dateUpperBound).ToList();
            // Rows dated after the current UTC time, the time the history items carry, are left
            // out of both lists.
            result.DynamicItems = data.Where(x => x.DateTime > dateUpperBound && x.DateTime <= DateTime.UtcNow).ToList();
            return result;
        }

        /// <summary>
        /// Items is assigned only when at least one unsent row exists. Otherwise it keeps whatever
        /// the constructor set.
        /// </summary>
        public UserAggregateStatisticsForPortal GetUserAggregateStatisticsForPortal(string domain)
        {
            UserAggregateStatisticsForPortal result = new UserAggregateStatisticsForPortal();
            List<UserAggregateStatistics> data = GetUserAggregateStatisticsSinceLastSentToPortal(domain);
            if (data.Any())
            {
                result.Items = data;
            }
            return result;
        }

        public void UpdateTimeAggregateStatisticsLastSendDate(string domain, DateTime date)
        {
            ExecuteQuery(UPDATE_TIME_AGGREGATE_STATISTICS_LAST_SEND_DATE_SP, domain, new
            {
                Date = date
            }, commandType: CommandType.StoredProcedure);
        }

        /// <summary>
        /// Each id becomes one row with an ID column in a table-valued parameter of type
        /// [dbo].[Array]. The date may be null. A null list throws from Select before any database
        /// call is made.
        /// </summary>
        public void UpdateUserAggregateStatisticsLastSendDate(string domain, List<string> userIds, DateTime? date)
        {
            ExecuteQuery(UPDATE_USER_AGGREGATE_STATISTICS_LAST_SEND_DATE_SP, domain, new
            {
                @UserIds = DbHelpers.AsTableValuedParameter(userIds.Select(x => new { ID = (string)x }), "[dbo].[Array]"),
                Date = date
            }, commandType: CommandType.StoredProcedure);
        }

        /// <summary>
        /// Groups by user and item type, counting the items and summing their sizes. Example: three
        /// items for one user and type with sizes 10, 20 and 30 become one row with Count 3 and
        /// Size 60.
        /// </summary>
        private void SaveUserStats(string domain, List<AggregateStatistics> items)
        {
            List<UserAggregateStatistics> userItems = items.GroupBy(b => new
            {
                UserId = b.UserId,
                ItemType = b.ItemType
            }).Select(b => new UserAggregateStatistics
            {
                UserId = b.Key.UserId,
                ItemType = b.Key.ItemType,
                Count = b.Count(),
                Size = b.Sum(c => c.Size)
            }).ToList();

            // The grouping is done before the retry lambda, so every attempt sends the same list
            // instead of regrouping.
            _retryExecuter.Execute(() =>
            {
                using (IDbConnection conn = _connectionFactory.CreateConnection())
                {               
                    OpenConnection(conn, MERGE_USER_SP);
                    // When the switch to the domain's database fails, the merge is skipped without
                    // an exception from this method.
                    if (ChangeDataBase(conn, domain))
                    {
                        conn.Execute(MERGE_USER_SP, 
                        new
                        {
                            @TVP = DbHelpers.AsTableValuedParameter(userItems, "UserAggregateStatisticsType")
                        }, 
                        commandType: CommandType.StoredProcedure);
                    }
                }
            }, MERGE_USER_SP, false, false);
        }

        private void SaveTimeStats(string domain, List<AggregateStatistics> items)
        {
            // The date-range query runs once here, outside the retry, before the merge attempt.
            var timeItems = GetGroupedTimeAggregateStatistics(items, domain);
            _retryExecuter.Execute(() =>
            {
                using (IDbConnection conn = _connectionFactory.CreateConnection())
                {
                    OpenConnection(conn, MERGE_TIME_SP);
                    if(ChangeDataBase(conn, domain))
                    {
                        conn.Execute(MERGE_TIME_SP, 
                        new
                        {
                            @TVP = DbHelpers.AsTableValuedParameter(timeItems, "TimeAggregateStatisticsType")
                        }, 
                        commandType: CommandType.StoredProcedure);
                    }
                }
            }, MERGE_TIME_SP, false, false);
        }

        /// <summary>
        /// Buckets by minute across all users and item types. Example: one item of type A and one
        /// of type B, both at 10:05, become a single row with StatDate 10:05:00 and Count 2.
        /// </summary>
        private void SavePerformanceStats(string domain, List<AggregateStatistics> items)
        {
            var timeItems = items.GroupBy(b => new
            {
                b.Year,
                b.Month,
                b.Day,
                b.Hour,
                b.Minute
            }).Select(b => new RollingPerformanceStatistics
            {
                StatDate = new DateTime(b.Key.Year, b.Key.Month, b.Key.Day, b.Key.Hour, b.Key.Minute, 0),
                Count = b.Count(),
                Size = b.Sum(c => c.Size)
            }).ToList();

            _retryExecuter.Execute(() =>
            {
                using (IDbConnection conn = _connectionFactory.CreateConnection())
                {
                    OpenConnection(conn, MERGE_PERFORMANCE_SP);
                    if(ChangeDataBase(conn, domain))
                    {
                        conn.Execute(MERGE_PERFORMANCE_SP, 
                        new
                        {
                            @TVP = DbHelpers.AsTableValuedParameter(timeItems, "RollingPerformanceStatisticsType")
                        }, commandType: CommandType.StoredProcedure);
                    }
                }
            }, MERGE_PERFORMANCE_SP, false, false);
        }

        /// <summary>
        /// Picks the bucket width from the span of the domain's stored range. Under one whole day
        /// groups by minute, one to seven days by hour, and more than seven days by day. When no
        /// range is stored yet, grouping is by minute.
        /// </summary>
        private List<TimeAggregateStatistics> GetGroupedTimeAggregateStatistics(List<AggregateStatistics> items, string domain)
        {
            List<TimeAggregateStatistics> timeItems = new List<TimeAggregateStatistics>();
            TimeAggregateStatisticsDateRange dateRange = ExecuteSingleQueryInternal<TimeAggregateStatisticsDateRange>(GET_DATE_RANGE_SP, domain, commandType: CommandType.StoredProcedure);
            if (dateRange.MinDate.HasValue && dateRange.MaxDate.HasValue)
            {
                int diffDays = (dateRange.MaxDate.Value - dateRange.MinDate.Value).Days;
                // Example: a stored range of 3 days 4 hours gives diffDays 3, so items at 10:05
                // and 10:40 of the same type merge into one 10:00 row.
                if (diffDays < 1)
                {
                    timeItems = items.GroupBy(b => new
                    {
                        b.ItemType,
                        b.Year,
                        b.Month,
                        b.Day,
                        b.Hour,
                        b.Minute
                    }).Select(b => new TimeAggregateStatistics
                    {
                        ItemType = b.Key.ItemType,
                        Year = b.Key.Year,
                        Month = b.Key.Month,
                        Day = b.Key.Day,
                        Hour = b.Key.Hour,
                        Minute = b.Key.Minute,
                        Count = b.Count(),
                        Size = b.Sum(c => c.Size)
                    }).ToList();
                }
                else if (1 <= diffDays && diffDays <= 7)
                {
                    // Minute is set to 0 so every hourly row has a fixed minute value in the
                    // table-valued parameter.
                    timeItems = items.GroupBy(b => new
                    {
                        b.ItemType,
                        b.Year,
                        b.Month,
                        b.Day,
                        b.Hour
                    }).Select(b => new TimeAggregateStatistics
                    {
                        ItemType = b.Key.ItemType,
                        Year = b.Key.Year,
                        Month = b.Key.Month,
                        Day = b.Key.Day,
                        Hour = b.Key.Hour,
                        Minute = 0,
                        Count = b.Count(),
                        Size = b.Sum(c => c.Size)
                    }).ToList();
                }
                else
                {
                    // Hour and Minute are set to 0 so that daily rows carry the same key shape as
                    // the finer buckets.
                    timeItems = items.GroupBy(b => new
                    {
                        b.ItemType,
                        b.Year,
                        b.Month,
                        b.Day
                    }).Select(b => new TimeAggregateStatistics
                    {
                        ItemType = b.Key.ItemType,
                        Year = b.Key.Year,
                        Month = b.Key.Month,
                        Day = b.Key.Day,
                        Hour = 0,
                        Minute = 0,
                        Count = b.Count(),
                        Size = b.Sum(c => c.Size)
                    }).ToList();
                }
            }
            else
            {
                // With no stored range, the finest (per-minute) grouping is used, the same as the
                // under-one-day case.
                timeItems = items.GroupBy(b => new
                {
                    b.ItemType,
                    b.Year,
                    b.Month,
                    b.Day,
                    b.Hour,
                    b.Minute
                }).Select(b => new TimeAggregateStatistics
                {
                    ItemType = b.Key.ItemType,
                    Year = b.Key.Year,
                    Month = b.Key.Month,
                    Day = b.Key.Day,
                    Hour = b.Key.Hour,
                    Minute = b.Key.Minute,
                    Count = b.Count(),
                    Size = b.Sum(c => c.Size)
                }).ToList();
            }
            return timeItems;
        }

        private List<TimeAggregateStatistics> GetTimeAggregateStatisticsSinceLastSentToPortal(string domain)
        {
            return ExecuteListQueryInternal<TimeAggregateStatistics>(GET_TIME_AGGREGATE_STATISTICS_SINCE_LAST_SEND_DATE_SP, domain,
                commandType: CommandType.StoredProcedure).ToList();
        }

        /// <summary>
        /// Returns the unsent user aggregate rows; GetUserAggregateStatisticsForPortal wraps them
        /// in its result.
        /// </summary>
        public List<UserAggregateStatistics> GetUserAggregateStatisticsSinceLastSentToPortal(string domain)
        {
            return ExecuteListQueryInternal<UserAggregateStatistics>(GET_USER_AGGREGATE_STATISTICS_SINCE_LAST_SEND_DATE_SP, domain,
                commandType: CommandType.StoredProcedure).ToList();
        }
    }
}
