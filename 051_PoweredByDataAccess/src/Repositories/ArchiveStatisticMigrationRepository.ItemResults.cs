using Dapper;
using PoweredBy.Common.Models;
using PoweredBy.DataAccess.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace PoweredBy.DataAccess.Repositories
{
	/// <summary>
	/// The archived item results of a run ([dbo].[ItemResultsArchive]) in SQL Server form; the
	/// filters and paging mean the same as in the PostgreSQL repository.
	/// </summary>
	public partial class ArchiveStatisticMigrationRepository
	{
		private const string CLEANUP_ITEM_RESULTS_ARCHIVE_SP = "CleanupItemResultsArchive";

		private static readonly HashSet<string> ItemResultSortColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"Id", "ItemId", "UserId", "Operation", "DetailedType", "Code", "Reason", "Details", "ProcessedAt"
		};

		/// <summary>
		/// Pages count from 0.
		/// </summary>
		public IList<ItemResultArchiveEntry> GetItemResults(int archiveId, int pageNumber, int pageSize, int? operation = null, string[] detailedTypes = null, string[] excludedDetailedTypes = null, int[] codes = null, string userId = null, string search = null, string sortColumn = null, SortDirection sortDirection = SortDirection.ASC)
		{
			var query = new StringBuilder();
			query.Append("SELECT * FROM [dbo].[ItemResultsArchive] WHERE [ArchiveId] = @ArchiveId");
			AppendItemResultFilters(query, operation, detailedTypes, excludedDetailedTypes, codes, userId, search);

			string direction = sortDirection == SortDirection.Asc ? "ASC" : "DESC";
			string column = !string.IsNullOrEmpty(sortColumn) && ItemResultSortColumns.Contains(sortColumn)
				? ItemResultSortColumns.First(c => string.Equals(c, sortColumn, StringComparison.OrdinalIgnoreCase))
				: "Id";
			query.Append($" ORDER BY [{column}] {direction}");
			query.Append(" OFFSET (@PageNumber * @PageSize) ROWS FETCH NEXT @PageSize ROWS ONLY;");

			DynamicParameters parameters = BuildItemResultParameters(archiveId, operation, detailedTypes, excludedDetailedTypes, codes, userId, search);
			parameters.Add("PageSize", pageSize);
			parameters.Add("PageNumber", pageNumber);

			return ExecuteListQueryInternal<ItemResultArchiveEntry>(query.ToString(), null, parameters)?.ToList() ?? new List<ItemResultArchiveEntry>();
		}

		public int GetItemResultsCount(int archiveId, int? operation = null, string[] detailedTypes = null, string[] excludedDetailedTypes = null, int[] codes = null, string userId = null, string search = null)
		{
			var query = new StringBuilder();
			query.Append("SELECT COUNT(*) FROM [dbo].[ItemResultsArchive] WHERE [ArchiveId] = @ArchiveId");
			AppendItemResultFilters(query, operation, detailedTypes, excludedDetailedTypes, codes, userId, search);
			query.Append(";");

			return ExecuteScalarQueryInternal<int>(query.ToString(), null, BuildItemResultParameters(archiveId, operation, detailedTypes, excludedDetailedTypes, codes, userId, search));
		}

		/// <summary>
		/// Rows go in batches of 200 (nine parameters a row stays under SQL Server's 2100
		/// parameter limit); null or empty input writes nothing.
		/// </summary>
		public void WriteItemResultsToArchive(int archiveId, IList<ItemResultArchiveEntry> items)
		{
			if (items == null || items.Count == 0)
			{
				return;
			}

			const int batchSize = 200;
			for (int i = 0; i < items.Count; i += batchSize)
			{
				var batch = items.Skip(i).Take(batchSize).ToList();
				var insertQuery = new StringBuilder();
				insertQuery.Append("INSERT INTO [dbo].[ItemResultsArchive] ([ArchiveId], [ItemId], [UserId], [Operation], [DetailedType], [Code], [Reason], [Details], [ProcessedAt]) VALUES ");

				var parameters = new DynamicParameters();
				parameters.Add("ArchiveId", archiveId);
				for (int j = 0; j < batch.Count; j++)
				{
					if (j > 0) insertQuery.Append(", ");
					insertQuery.Append($"(@ArchiveId, @ItemId{j}, @UserId{j}, @Operation{j}, @DetailedType{j}, @Code{j}, @Reason{j}, @Details{j}, @ProcessedAt{j})");

					parameters.Add($"ItemId{j}", batch[j].ItemId);
					parameters.Add($"UserId{j}", batch[j].UserId);
					parameters.Add($"Operation{j}", (int)batch[j].Operation);
					parameters.Add($"DetailedType{j}", batch[j].DetailedType);
					parameters.Add($"Code{j}", batch[j].Code);
					parameters.Add($"Reason{j}", batch[j].Reason);
					parameters.Add($"Details{j}", batch[j].Details);
					parameters.Add($"ProcessedAt{j}", batch[j].ProcessedAt);
				}

				insertQuery.Append(";");
				ExecuteQuery(insertQuery.ToString(), null, parameters);
			}
		}

		public void MarkItemResultsArchived(int archiveId)
		{
			ExecuteQuery("UPDATE [dbo].[Archive] SET [ItemResultsArchived] = 1 WHERE [Id] = @ArchiveId;", null, new { ArchiveId = archiveId });
		}

		/// <summary>
		/// The procedure keeps the item results of the newest maxRunsToKeep runs of the
		/// configuration and returns how many it removed.
		/// </summary>
		public int CleanupOldItemResultArchives(Guid configurationId, int maxRunsToKeep)
		{
			return ExecuteSingleQueryInternal<int>(CLEANUP_ITEM_RESULTS_ARCHIVE_SP, null, new
			{
				ConfigurationId = configurationId,
				MaxRunsToKeep = maxRunsToKeep
			}, CommandType.StoredProcedure);
		}

		private static void AppendItemResultFilters(StringBuilder query, int? operation, string[] detailedTypes, string[] excludedDetailedTypes, int[] codes, string userId, string search)
		{
			if (operation.HasValue)
			{
				query.Append(" AND [Operation] = @Operation");
			}

			if (detailedTypes != null && detailedTypes.Length > 0)
			{
				query.Append(" AND [DetailedType] IN @DetailedTypes");
			}

			if (excludedDetailedTypes != null && excludedDetailedTypes.Length > 0)
			{
				query.Append(" AND [DetailedType] NOT IN @ExcludedDetailedTypes");
			}

			if (codes != null && codes.Length > 0)
			{
				query.Append(" AND [Code] IN @Codes");
			}

			if (!string.IsNullOrEmpty(userId))
			{
				query.Append(" AND [UserId] = @UserId");
			}

			if (!string.IsNullOrEmpty(search))
			{
				query.Append(" AND ([ItemId] LIKE @Search OR [UserId] LIKE @Search OR [DetailedType] LIKE @Search OR [Reason] LIKE @Search OR [Details] LIKE @Search)");
			}
		}

		private static DynamicParameters BuildItemResultParameters(int archiveId, int? operation, string[] detailedTypes, string[] excludedDetailedTypes, int[] codes, string userId, string search)
		{
			var parameters = new DynamicParameters();
			parameters.Add("ArchiveId", archiveId);
			parameters.Add("Operation", operation);
			if (detailedTypes != null && detailedTypes.Length > 0) parameters.Add("DetailedTypes", detailedTypes);
			if (excludedDetailedTypes != null && excludedDetailedTypes.Length > 0) parameters.Add("ExcludedDetailedTypes", excludedDetailedTypes);
			if (codes != null && codes.Length > 0) parameters.Add("Codes", codes);
			parameters.Add("UserId", userId);
			parameters.Add("Search", !string.IsNullOrEmpty(search) ? $"%{search}%" : null);
			return parameters;
		}
	}
}
