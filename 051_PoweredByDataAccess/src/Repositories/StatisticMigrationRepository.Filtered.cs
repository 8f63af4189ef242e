using Dapper;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using mireza.Migration.Core.ParallelMigration;
using PoweredBy.Common.Models;
using PoweredBy.DataAccess.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PoweredBy.DataAccess.Repositories
{
    /// <summary>
    /// The filtered and paged reads of the statistics database in SQL Server form (same results
    /// as the PostgreSQL repository).
    /// </summary>
    public partial class StatisticMigrationRepository
    {
        /// <summary>
        /// pageNumber counts from 1 (0 is taken as 1); without page size and number every row is
        /// returned. Total counts the whole table, TotalFiltered the rows that match.
        /// </summary>
        public MigrationItemsStatisticsEntry GetMigrationItemsStatistics(string applicationName, int? pageSize, int? pageNumber, string sortColumn, SortDirection sortDirection, string filter = null, List<MigrationState> states = null)
        {
            bool paged = pageSize != null && pageNumber != null;
            int size = paged ? pageSize.Value : int.MaxValue;
            int zeroBasedPage = paged ? Math.Max((pageNumber.Value == 0 ? 1 : pageNumber.Value) - 1, 0) : 0;

            // The older form counts pages from 0 and reports the filtered count as Total.
            MigrationItemsStatisticsEntry result = GetMigrationItemsStatistics(applicationName, size, zeroBasedPage, sortColumn, sortDirection, filter, states);
            result.TotalFiltered = result.Total;
            result.Total = ExecuteScalarQueryInternal<int>("SELECT COUNT(*) FROM [userstatistics]", applicationName);
            return result;
        }

        public MigrationDetailsFilteredResult GetMigrationDetails(string applicationName, string userId, MigrationItemsDetailsFilter filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            string tableItemResult = filter.ItemResultOperationType == ItemResult.OperationType.Import ? "[dbo].[itemresultimport]" : "[dbo].[itemresultexport]";
            var queryBuilder = new StringBuilder();
            queryBuilder.AppendLine($"SELECT * FROM {tableItemResult} WHERE [UserId]=@UserId");

            switch (filter.MigrationItemStatus)
            {
                case MigrationResultType.Success:
                    queryBuilder.AppendLine("AND [Code] in (200, 201)");
                    break;
                case MigrationResultType.Skip:
                    queryBuilder.AppendLine("AND [Code] = 501");
                    break;
                case MigrationResultType.Failure:
                    queryBuilder.AppendLine("AND [Code] not in (200, 201, 501)");
                    break;
            }

            switch (filter.ParallelMigrationType)
            {
                case ParallelMigrationType.NonParallel:
                    queryBuilder.AppendLine("AND [DetailedType] <> 'Document' AND [DetailedType] <> 'DocumentFolder' AND [DetailedType] <> 'LinkParser'");
                    break;
                case ParallelMigrationType.LinkParser:
                    queryBuilder.AppendLine("AND [DetailedType] = 'LinkParser'");
                    break;
                case ParallelMigrationType.Document:
                    queryBuilder.AppendLine("AND ([DetailedType] = 'Document' OR [DetailedType] = 'DocumentFolder')");
                    break;
            }

            if (!string.IsNullOrEmpty(filter.SearchDetails))
            {
                queryBuilder.AppendLine("AND ([Id] LIKE '%' + @SearchDetails + '%' OR [Reason] LIKE '%' + @SearchDetails + '%' OR [Details] LIKE '%' + @SearchDetails + '%')");
            }

            // OFFSET needs an ORDER BY in SQL Server; without a sorting column the rows keep the
            // table's order.
            string orderBy = "(SELECT NULL)";
            if (filter.SortingColumn != null)
            {
                var sortingProp = typeof(ItemResultEntry).GetProperties()
                    .FirstOrDefault(x => string.Compare(x.Name, filter.SortingColumn, StringComparison.InvariantCultureIgnoreCase) == 0)
                    ?.Name;

                if (sortingProp == null)
                {
                    throw new ArgumentException($"Invalid column sorting name: {filter.SortingColumn}");
                }

                orderBy = $"[{sortingProp}] {(filter.SortDirection == SortDirection.Ascending ? "ASC" : "DESC")}";
            }

            queryBuilder.AppendLine($"ORDER BY {orderBy}");
            queryBuilder.AppendLine("OFFSET @PageStart ROWS FETCH NEXT @PageLength ROWS ONLY;");

            var parameters = new DynamicParameters();
            parameters.Add(nameof(ItemResultEntry.UserId), userId);
            parameters.Add(nameof(MigrationItemsDetailsFilter.PageStart), filter.PageStart);
            parameters.Add(nameof(MigrationItemsDetailsFilter.SearchDetails), filter.SearchDetails);
            parameters.Add(nameof(MigrationItemsDetailsFilter.PageLength), filter.PageLength);

            var items = ExecuteListQueryInternal<ItemResultEntry>(queryBuilder.ToString(), applicationName, parameters);
            int count = ExecuteScalarQueryInternal<int>($"SELECT COUNT(*) FROM {tableItemResult} WHERE [UserId]=@UserId;", applicationName, parameters);

            return new MigrationDetailsFilteredResult
            {
                MigrationItemDetails = items?.ToList() ?? new List<ItemResultEntry>(),
                TotalCount = count
            };
        }

        public List<ParallelStatistics> GetParallelStatisticsByStates(string applicationName, List<MigrationState> states)
        {
            if (states == null || states.Count == 0)
            {
                return new List<ParallelStatistics>();
            }

            var parameters = new DynamicParameters();
            parameters.Add("States", states.Select(state => state.ToString("G")).ToList());
            return ExecuteListQueryInternal<ParallelStatistics>("SELECT * FROM [dbo].[ParallelStatistics] WHERE [State] IN @States;", applicationName, parameters)?.ToList()
                ?? new List<ParallelStatistics>();
        }

        public List<MultipleSourceAccountUserStatistics> GetMultipleSourceAccountUserStatistics(string applicationName, List<string> userIds)
        {
            if (userIds == null || userIds.Count == 0)
            {
                return new List<MultipleSourceAccountUserStatistics>();
            }

            var parameters = new DynamicParameters();
            parameters.Add("UserIds", userIds);
            return ExecuteListQueryInternal<MultipleSourceAccountUserStatistics>("SELECT * FROM [dbo].[MultipleSourceAccountUserStatistics] WHERE [UserId] IN @UserIds;", applicationName, parameters)?.ToList()
                ?? new List<MultipleSourceAccountUserStatistics>();
        }
    }
}
