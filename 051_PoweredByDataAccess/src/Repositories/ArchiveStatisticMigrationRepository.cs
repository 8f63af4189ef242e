/*
 * Reads and writes migration archive records in SQL Server through Dapper, mixing stored
 * procedures with inline SQL. Simple lookups go through the base class helpers
 * ExecuteSingleQueryInternal, ExecuteListQueryInternal, GetList and ExecuteQuery. The heavier
 * reads open their own connection inside _retryExecuter.Execute and wrap connection.Open in a
 * second, nested retry call. GetArchiveMigration sends one multi-statement batch whose result sets
 * must be read in the order they are emitted. It then calls GetMultipleSourceAccountDetailsArchive
 * to attach per-user multiple-source details to the returned page.
 */
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common;
using MelveVia.Grpc.Common.Models;
using mireza.Common;
using mireza.Migration.Core;
using Dapper;
using NLog;
using PoweredBy.Common.Models;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Models.Paged;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using ILogger = NLog.ILogger;

namespace PoweredBy.DataAccess.Repositories
{
	public partial class ArchiveStatisticMigrationRepository : BaseQueryRepository, IArchiveStatisticMigrationRepository
	{
		/// <summary>
		/// Names of stored procedures called below; they must match the database objects exactly,
		/// since they are sent as command text.
		/// </summary>
		private const string INSERT_ARCHIVE_SP = "InsertArchive";
		private const string GET_BY_PROJECT_ID_SP = "GetArchivesByProjectId";
		private const string GET_OVERALL_MIGRATION_TIME_FOR_PROJECT_SP = "GetOverallMigrationTimeForProject";

		private const string GET_ARCHIVE_SP = "GetArchive";
		private const string GET_PAGED_ARCHIVES_SP = "GetPagedArchives";

		public ArchiveStatisticMigrationRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
			: base(connectionFactory, retryExecuter)
		{

		}

		/// <summary>
		/// Inserts through InsertArchive and returns the single int the procedure selects as the
		/// new id, or 0 when it selects no row. Any exception that leaves the retry wrapper becomes
		/// a failed Status carrying the message and Value -1 rather than propagating.
		/// </summary>
		public ActionResult<int> CreateArchive(ArchiveEntry entry)
		{
			try
			{
				var archiveId = _retryExecuter.Execute(() =>
				{
					using (var connection = _connectionFactory.CreateConnection())
					{
						// Opening has its own retry call and label, nested inside the outer retry
						// for the whole insert.
						_retryExecuter.Execute(connection.Open, "Create migration archive - open database connection");

						return connection.Query<int>(
						 INSERT_ARCHIVE_SP,
						 new
						 {
							 entry.ConfigurationId,
							 entry.StartDate,
							 entry.CompletedDate,
							 entry.SourcePlatform,
							 entry.DestinationPlatform,
							 entry.DestinationDomain,
							 entry.SerializedArchiveSummaryData
						 },
						 commandType: CommandType.StoredProcedure)
						 .SingleOrDefault();
					}
				}, "Create migration archive");

				return new ActionResult<int> { Status = new Status { Success = true }, Value = archiveId };
			}
			catch (Exception ex)
			{
				return new ActionResult<int> { Status = new Status { Message = ex.Message, Success = false }, Value = -1 };
			}
		}

		/// <summary>
		/// Treats the highest id for the configuration as the latest archive; TOP(1) with ORDER BY
		/// id DESC returns at most that one row.
		/// </summary>
		public ArchiveEntry GetLatestArchive(Guid configurationId)
		{
			return ExecuteSingleQueryInternal<ArchiveEntry>($"SELECT TOP(1) * FROM [dbo].[Archive] WHERE ConfigurationId = @ConfigurationId ORDER BY [id] DESC",
				null,
				new { ConfigurationId = configurationId });
		}

		public int GetArchiveCount(Guid configurationId)
		{
			return ExecuteSingleQueryInternal<int>("SELECT COUNT(*) FROM [dbo].[Archive] WHERE ConfigurationId=@ConfigurationId", null,
				new { ConfigurationId = configurationId });
		}

		public List<ArchiveMigrationDurationsEntry> GetOverallMigrationTimeForProject(Guid projectId)
		{
			return ExecuteListQueryInternal<ArchiveMigrationDurationsEntry>(GET_OVERALL_MIGRATION_TIME_FOR_PROJECT_SP, null,
				new
				{
					ProjectId = projectId,
				}, CommandType.StoredProcedure).ToList();
		}

		/// <summary>
		/// Dapper expands the UserIds sequence into one parameter per id inside the IN list. The
		/// result is assigned inside the retried lambda, so the value from the attempt that
		/// finished is what gets returned.
		/// </summary>
		private List<UserStatisticEntry> GetMultipleSourceAccountDetailsArchive(int archiveId, IEnumerable<string> userIds)
		{
			var query = new StringBuilder();
			query.AppendLine("SELECT * FROM [dbo].[MultipleSourceUserStatisticsArchive] WHERE [ArchiveId] = @ArchiveId AND [UserId] IN @UserIds;");

			List<UserStatisticEntry> result = new List<UserStatisticEntry>();
			_retryExecuter.Execute(() =>
			{
				using (var connection = _connectionFactory.CreateConnection())
				{
					_retryExecuter.Execute(connection.Open, "Get archive migration details for multiple source account - open database connection");

					using (var multi = connection.QueryMultiple(query.ToString(), new { ArchiveId = archiveId, UserIds = userIds }))
					{
						result = multi.Read<UserStatisticEntry>().ToList();
					}
				}
			}, "Get archive migration details for multiple source account");

			return result;
		}

		/// <summary>
		/// Returns one page of user statistics for an archive, together with the archive row, its
		/// totals and the status counts, all from one batch. pageNumber is zero-based: pageSize 20
		/// and pageNumber 2 skip 40 rows and return rows 41 to 60. A null filter keeps every user,
		/// and any other filter keeps users whose UserId contains it.
		/// </summary>
		public ArchiveMigrationEntry GetArchiveMigration(int archiveId, int pageSize, int pageNumber, string sortColumn, SortDirection sortDirection, string filter = null, List<MigrationState> states = null)
		{
			ArchiveMigrationEntry result = new ArchiveMigrationEntry();
			var query = new StringBuilder();
			// get archive
			query.AppendLine($"SELECT * FROM [dbo].[Archive] WHERE [Id] = @ArchiveId;");
			// get total archive statistics
			query.AppendLine($"SELECT * FROM [dbo].[TotalStatisticsArchive] WHERE [ArchiveId] = @ArchiveId;");
			// create temp table
			query.AppendLine($"DECLARE @user_statistics TABLE (UserId nvarchar(2048), UserExportName nvarchar(2048), ArchiveId int,TotalImportSuccess int,TotalExportSuccess int,TotalExportFailure int,TotalImportFailure int,[Status]nvarchar(2048),[State] nvarchar(2048), [SlaveId] nvarchar(2048), [SizeImported] bigint, [MigrateItemsInParallel] bit)");
			//get total number of items
			query.AppendLine("INSERT @user_statistics SELECT  [UserId], [UserExportName], [ArchiveId],[TotalImportSuccess],[TotalExportSuccess],[TotalExportFailure],[TotalImportFailure],[Status],[State],[SlaveId], [SizeImported], [MigrateItemsInParallel]");
			// The filter is tested in SQL, so a null @Filter passes every row; the States clause
			// appended next continues this same WHERE.
			query.AppendLine("FROM [UserStatisticsArchive] WHERE [ArchiveId] = @ArchiveId AND (@Filter IS NULL OR [UserId] LIKE '%' + @Filter + '%')");
			// States are written into the SQL as quoted enum names, so Failed and Success give AND
			// [State] IN ('Failed','Success'); a null or empty list adds no condition.
			if (states != null && states.Count > 0)
			{
				query.Append($" AND [State] IN ({string.Join(",", states.Select(b => "'" + b.ToString("G") + "'"))})");
			}
			// @@ROWCOUNT must directly follow the INSERT, so Total is the number of rows left
			// after filter and states; any statement placed between the two would change it.
			query.AppendLine("SELECT @@ROWCOUNT as 'Total'");
			// Failed and Completed read the archive table directly, so unlike Total they ignore
			// filter and states; Completed counts both Success and Warning.
			query.AppendLine("SELECT count(*) as 'Failed' FROM [userstatisticsArchive] WHERE [ArchiveId]= @ArchiveId AND [State] = 'Failed'");
			query.AppendLine("SELECT count(*) as 'Completed' FROM [userstatisticsArchive] WHERE[ArchiveId]=@ArchiveId AND ([State] = 'Success' OR [State] = 'Warning')");
			//sorting and pagination
			query.AppendLine("SELECT * FROM  @user_statistics ");
			// Any direction other than Asc sorts descending.
			string sortDir = sortDirection == SortDirection.Asc
				? "ASC"
				: "DESC";
			// Only the CASE whose name equals @sortCol yields values; the others yield NULL for
			// every row. One ORDER BY therefore serves each listed column. Columns outside the
			// list, such as SizeImported, give no defined order.
			query.AppendLine(
				$"ORDER BY CASE WHEN @sortCol='UserId' THEN UserId END {sortDir}," +
				$"CASE WHEN @sortCol='TotalImportSuccess' THEN TotalImportSuccess END {sortDir}," +
				$"CASE WHEN @sortCol='TotalExportSuccess' THEN TotalExportSuccess END {sortDir}," +
				$"CASE WHEN @sortCol='TotalExportFailure' THEN TotalExportFailure END {sortDir}," +
				$"CASE WHEN @sortCol='TotalImportFailure' THEN TotalImportFailure END {sortDir}," +
				$"CASE WHEN @sortCol='Status' THEN Status END {sortDir}," +
				$"CASE WHEN @sortCol='SlaveId' THEN SlaveId END {sortDir}," +
				$"CASE WHEN @sortCol='State' THEN State END {sortDir}");
			// OFFSET needs the ORDER BY above; the offset is rows skipped, not pages.
			query.AppendLine("OFFSET (@PageSize * @PageNumber) ROWS");
			query.AppendLine("FETCH NEXT @PageSize ROWS ONLY;");

			_retryExecuter.Execute(() =>
			{
				using (var connection = _connectionFactory.CreateConnection())
				{
					_retryExecuter.Execute(connection.Open, "Get archive migration - open database connection");

					using (var multi = connection.QueryMultiple(
						query.ToString(), new
						{
							ArchiveId = archiveId,
							PageSize = pageSize,
							PageNumber = pageNumber,
							SortCol = sortColumn,
							Filter = filter
						}))
					{
						// DECLARE and INSERT produce no result sets, so the reads follow the
						// SELECTs: archive, totals, Total, Failed, Completed, page. Single throws
						// when no archive has this id. Missing totals become an empty entry below.
						result.Archive = multi.Read<ArchiveEntry>().Single();
						result.TotalStatistic = multi.Read<TotalStatisticArchiveEntry>().FirstOrDefault();
						result.Total = multi.Read<int>().Single();
						result.Failed = multi.Read<int>().Single();
						result.Completed = multi.Read<int>().Single();
						result.Items = multi.Read<UserStatisticArchiveEntry>().ToList();
					}
					if (result.TotalStatistic == null)
					{
						result.TotalStatistic = new TotalStatisticArchiveEntry();
					}
				}
			}, "Get archive migrations");

			// get info about multiple source accounnts
			var userIds = result.Items.Select(x => x.UserId);
			// The second query runs only when the page has users. Each item receives the rows with
			// exactly its UserId, scanning the whole detail list once per item.
			if (userIds.Any())
			{
				var multipleSourceDetails = GetMultipleSourceAccountDetailsArchive(archiveId, userIds);
				foreach (var item in result.Items)
				{
					item.MultipleSourceAccountDetails = multipleSourceDetails.Where(x => x.UserId == item.UserId).ToList();
				}
			}

			return result;
		}

		/// <summary>
		/// ThrowIf rejects an empty userIds list. Counts are split by ParallelMigrationType:
		/// Documents rows get the document counters, and other rows get the total minus them. For
		/// example, TotalExportSuccess 100 with DocumentExportSuccess 30 gives 30 for Documents and
		/// 70 otherwise.
		/// </summary>
		public List<ParallelStatsArchiveEntry> GetParallelStatistics(int archiveId, List<string> userIds)
		{
			ThrowIf.Argument.IsEmpty(userIds, nameof(userIds));
			var query = new StringBuilder();
			query.AppendLine("SELECT PSA.[SizeImported], PSA.[StartedOnUtc], PSA.[CompletedOnUtc], PSA.[ResultStatus], PSA.[State], PSA.[Status], PSA.[ParallelMigrationType], PSA.[TypesToMigrate], PSA.[UserId],");
			query.AppendLine("CASE WHEN PSA.[ParallelMigrationType] = 'Documents' THEN USA.[DocumentExportSuccess] ELSE USA.[TotalExportSuccess] - USA.[DocumentExportSuccess] END AS 'TotalExportSuccess',");
			query.AppendLine("CASE WHEN PSA.[ParallelMigrationType] = 'Documents' THEN USA.[DocumentImportSuccess] ELSE USA.[TotalImportSuccess] - USA.[DocumentImportSuccess] END AS 'TotalImportSuccess',");
			query.AppendLine("CASE WHEN PSA.[ParallelMigrationType] = 'Documents' THEN USA.[DocumentExportFailure] ELSE USA.[TotalExportFailure] - USA.[DocumentExportFailure] END AS 'TotalExportFailure',");
			query.AppendLine("CASE WHEN PSA.[ParallelMigrationType] = 'Documents' THEN USA.[DocumentImportFailure] ELSE USA.[TotalImportFailure] - USA.[DocumentImportFailure] END AS 'TotalImportFailure'");
			query.AppendLine("FROM [ParallelStatisticsArchive] as PSA");
			query.AppendLine("INNER JOIN [UserStatisticsArchive] as USA");
			// The collation makes the UserId match case-insensitive across the two tables.
			query.AppendLine("on PSA.[ArchiveId] = USA.[ArchiveId] AND PSA.[UserId] COLLATE SQL_Latin1_General_CP1_CI_AS = USA.[UserId]");
			query.AppendLine("WHERE PSA.ArchiveId = @ArchiveId AND PSA.UserId in ({0})");

			var parameters = new DynamicParameters();
			// Each id becomes its own parameter p0, p1 and so on, and the {0} placeholder becomes
			// @p0,@p1. ArchiveId is added only after the names are joined, so it stays out of the
			// IN list. The query must hold no other braces, or string.Format would misread them.
			userIds.Select((item, i) => new { item, i }).ToList().ForEach(b => parameters.Add($"p{b.i}", b.item));
			var formattedQuery = query.ToString();
			formattedQuery = string.Format(formattedQuery, string.Join(",", parameters.ParameterNames.Select(b => "@" + b)));
			parameters.Add("ArchiveId", archiveId);

			return ExecuteListQueryInternal<ParallelStatsArchiveEntry>(formattedQuery, null, parameters).ToList();
		}

		public IList<ArchiveEntry> GetAll(Guid configurationId)
		{
			return ExecuteListQueryInternal<ArchiveEntry>("SELECT * FROM [dbo].[Archive] where [ConfigurationId]=@ConfigurationId", null,
			   new { ConfigurationId = configurationId }).ToList();
		}

		public IList<ArchiveEntry> GetByProjectId(Guid projectId)
		{
			return GetList<ArchiveEntry>(GET_BY_PROJECT_ID_SP,
			   new { ProjectId = projectId }).ToList();
		}

		public IList<UserStatisticArchiveEntry> GetUserStatistics(Guid configurationId, int archiveId)
		{
			return ExecuteListQueryInternal<UserStatisticArchiveEntry>("SELECT * FROM [dbo].[UserStatisticsArchive] WHERE [ArchiveId] = @ArchiveId", null,
				new { ArchiveId = archiveId }).ToList();
		}

		public TotalStatisticArchiveEntry GetTotalStatistics(Guid configurationId, int archiveId)
		{
			return ExecuteSingleQueryInternal<TotalStatisticArchiveEntry>("SELECT * FROM [dbo].[TotalStatisticsArchive] WHERE [ArchiveId] = @ArchiveId", null,
				new { ArchiveId = archiveId });
		}

		/// <summary>
		/// Runs all six deletes as one batch through ExecuteQuery, clearing every table keyed by
		/// ArchiveId before the Archive row keyed by Id.
		/// </summary>
		public void DeleteArchive(int archiveId)
		{
			var query = new StringBuilder();
			query.AppendLine("DELETE [dbo].[TotalStatisticsArchive] WHERE [ArchiveId] = @ArchiveId;");
			query.AppendLine("DELETE [dbo].[UserStatisticsArchive] WHERE [ArchiveId] = @ArchiveId;");
			query.AppendLine("DELETE [dbo].[MigrationResults] WHERE [ArchiveId] = @ArchiveId;");
			query.AppendLine("DELETE [dbo].[ParallelStatisticsArchive] WHERE [ArchiveId] = @ArchiveId;");
			query.AppendLine("DELETE [dbo].[MultipleSourceUserStatisticsArchive] WHERE [ArchiveId] = @ArchiveId;");
			query.AppendLine("DELETE [dbo].[Archive] WHERE [Id] = @ArchiveId;");
			this.ExecuteQuery(query.ToString(), null, new { ArchiveId = archiveId });
		}

		public ArchiveEntry GetArchive(Guid configurationId, int archiveId)
		{
			return ExecuteSingleQueryInternal<ArchiveEntry>(GET_ARCHIVE_SP, null,
				new
				{
					ConfigurationId = configurationId,
					ArchiveId = archiveId
				}, CommandType.StoredProcedure);
		}

		public ArchiveEntry GetArchiveById(int archiveId)
		{
			return ExecuteSingleQueryInternal<ArchiveEntry>(@"SELECT Id,ConfigurationId,StartDate,CompletedDate,SourcePlatform,DestinationPlatform,DestinationDomain,
            SerializedArchiveSummaryData,EditableLabel
	        FROM [dbo].[Archive] WHERE [Id] = @ArchiveId", null,
				new { ArchiveId = archiveId });
		}

		/// <summary>
		/// The procedure must return the page rows first and then a single count row. TotalCount
		/// comes from that count, not from Items.Count.
		/// </summary>
		public IPagedEntry<ArchiveEntry> GetPaged(Guid configurationId, int pageNumber, int pageSize)
		{
			ArchivePagedEntry result = new ArchivePagedEntry();
			_retryExecuter.Execute(() =>
			{
				using (var connection = _connectionFactory.CreateConnection())
				{
					OpenConnection(connection, GET_PAGED_ARCHIVES_SP);
					using (var multi = connection.QueryMultiple(GET_PAGED_ARCHIVES_SP,
						new
						{
							ConfigurationId = configurationId,
							PageNumber = pageNumber,
							PageSize = pageSize,
						},
						commandType: CommandType.StoredProcedure))
					{
						result.Items = multi.Read<ArchiveEntry>().ToList();
						result.TotalCount = multi.Read<int>().Single();
					}
				}
			}, "Get paged archives");

			return result;
		}

		public void UpdateLabel(int archiveId, string labelValue)
		{
			ExecuteQuery(@"UPDATE [dbo].[Archive] SET [EditableLabel]=@LabelValue WHERE [Id] = @ArchiveId", null,
				new { ArchiveId = archiveId, LabelValue = labelValue });
		}

		/// <summary>
		/// Always throws NotSupportedException in this SQL Server implementation.
		/// </summary>
		public void DeleteArchivesForConfiguration(Guid configurationId)
		{
			throw new NotSupportedException("Not supported for MSSQL");
		}
	}
}
