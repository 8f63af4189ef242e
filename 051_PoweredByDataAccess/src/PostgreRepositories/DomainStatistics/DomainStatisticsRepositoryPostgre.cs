/*
 * Reads statistics from PostgreSQL by calling named database functions and maps the rows into
 * report models. Most methods reject an empty domain first, then call through the base helpers
 * ExecuteListFunctionInternal or ExecuteSingleFunctionInternal against the database that
 * GetDomainStatsDatabaseName returns for that domain. GetProjectDetails instead opens its own
 * connection to read a ref cursor, and GetProjectLevelReport takes a project id and no domain.
 */
using Dapper;
using mireza.Common;
using mireza.Migration.Core;
using Npgsql;
using PoweredBy.DataAccess.Models.DomainStatistics;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace PoweredBy.DataAccess.PostgreRepositories.DomainStatistics
{
	public class DomainStatisticsRepositoryPostgre : BaseDomainStatisticsRepositoryPostgre, IDomainStatisticsRepository
	{
		#region Stored Procedure names

		/// <summary>
		/// Names of the database functions called below; GetProjectDetails quotes its name for a
		/// direct call, and the others pass theirs to the base helpers.
		/// </summary>
		private const string GET_USER_DOMAIN_STATISTICS_SP = "GetUserDomainStatistics";
		private const string GET_USERS_DOMAIN_STATISTICS_SP = "GetUsersDomainStatistics";
		private const string GET_USERS_DOMAIN_STATISTICS_FULL_SP = "GetUsersDomainStatisticsFull";
		private const string GET_PROJECT_STATISTICS_DETAILS_SP = "GetProjectStatisticsDetails";
		private const string GET_PROJECT_STATISTICS_OVER_TIME_SP = "GetProjectStatisticsOverTime";
		private const string GET_PROJECT_PERFORMANCE_STATISTICS_SP = "GetProjectPerformanceStatistics";
		private const string GET_PROJECT_AGGREGATED_PERFORMANCE_STATISTICS_SP = "GetProjectAggregatedPerformanceStatistics";
		private const string GET_PROJECT_LEVEL_REPORT_SP = "GetProjectLevelReport";
		private const string GET_LINK_PARSER_STATISTICS_SP = "GetLinkParserStatisticsForPortal";

		#endregion

		public DomainStatisticsRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
			: base(connectionFactory, retryExecuter)
		{
		}

		/// <summary>
		/// Returns one page of per-user statistics; pageSize must be above zero, while pageNumber,
		/// filter and the sort values are passed to the function without checks.
		/// </summary>
		public UsersDomainStatisticsModel Get(string domain, int pageSize, int pageNumber, string filter = null, string sortColumn = "UserId", string sortDirection = "ASC")
		{
			ThrowIf.Argument.IsEmpty(domain, nameof(domain));
			ThrowIf.Argument.IsNegativeOrZero(pageSize, nameof(pageSize));
			var statistics = new UsersDomainStatisticsModel();

			// Rows come back as dynamic so the extra TotalItems column can be read alongside the
			// entry fields.
			var rawData = ExecuteListFunctionInternal<dynamic>(GET_USERS_DOMAIN_STATISTICS_SP, GetDomainStatsDatabaseName(domain),
				new
				{
					p_filter = filter,
					p_sort_direction = sortDirection,
					p_sort_column = sortColumn,
					p_page_size = pageSize,
					p_page_number = pageNumber,
				}).ToList();

			// With no rows the model is returned as constructed, so TotalCount and Items keep
			// whatever defaults UsersDomainStatisticsModel gives them.
			if (rawData.Count > 0)
			{
				// TotalCount is read from the first row only, so it is the function's reported
				// total rather than the page size; for example, 3 rows with TotalItems 250 give
				// TotalCount 250 and 3 Items.
				statistics.TotalCount = (int)rawData.First().TotalItems;
				statistics.Items = rawData.Select(x =>
					new UserDomainStatisticsEntry
					{
						UserId = x.UserId,
						Size = (long)x.Size,
						Count = (long)x.Count,
						Duration = x.Duration,
					}).ToList();
			}


			return statistics;
		}
		/// <summary>
		/// Unlike Get, this maps rows straight to UserDomainStatisticsEntry with no paging and
		/// leaves TotalCount unset.
		/// </summary>
		public UsersDomainStatisticsModel GetUsersDomainStatisticsFull(string domain)
		{
			ThrowIf.Argument.IsEmpty(domain, nameof(domain));

			var rawData = ExecuteListFunctionInternal<UserDomainStatisticsEntry>(GET_USERS_DOMAIN_STATISTICS_FULL_SP, GetDomainStatsDatabaseName(domain), null).ToList();

			var statistics = new UsersDomainStatisticsModel
			{
				Items = rawData
			};

			return statistics;
		}

		public List<DetailsUserDomainStatisticsEntry> GetDetails(string domain, string userId)
		{
			ThrowIf.Argument.IsEmpty(domain, nameof(domain));

			var rawData = ExecuteListFunctionInternal<DetailsUserDomainStatisticsEntry>(GET_USER_DOMAIN_STATISTICS_SP, GetDomainStatsDatabaseName(domain), new { p_userid = userId }).ToList();

			return rawData;
		}

		public ProjectDomainStatisticsEntry GetProjectDetails(string domain)
		{
			ThrowIf.Argument.IsEmpty(domain, nameof(domain));

			// Statistics rows plus duration
			var result = new ProjectDomainStatisticsEntry { Statistics = new List<ProjectStatisticsByItemTypeEntry>() };
			// A dedicated connection is used because the function hands back a ref cursor name and
			// an output value rather than a row set.
			using (var connection = new NpgsqlConnection(base.GetConnectionStringForDatabase(GetDomainStatsDatabaseName(domain))))
			{
				OpenConnection(connection, GET_PROJECT_STATISTICS_DETAILS_SP);
				// PostgreSQL ref cursors exist only inside the transaction that opened them, so
				// the call and the fetch must both run within it.
				using (var transaction = connection.BeginTransaction())
				{
					var parameters = new DynamicParameters();
					parameters.Add("total_seconds", dbType: null, direction: ParameterDirection.Output);
					parameters.Add("ref1", dbType: null, direction: ParameterDirection.Output);
					// The name is wrapped in double quotes so PostgreSQL keeps its mixed case
					// instead of folding it to lower case.
					connection.Execute($@"""{GET_PROJECT_STATISTICS_DETAILS_SP}""", parameters, commandType: CommandType.StoredProcedure);
					// ref1 carries the cursor's name and total_seconds becomes Duration; the rows
					// themselves come from the query FetchQuery builds for that name.
					var refCursorName = parameters.Get<string>("ref1");
					result.Duration = parameters.Get<long>("total_seconds");

					result.Statistics = connection.Query<ProjectStatisticsByItemTypeEntry>(FetchQuery(refCursorName), commandType: CommandType.Text).ToList();
				}
			}
			return result;
		}

		public List<ProjectDomainStatisticsOverTime> GetStatsOverTime(string domain)
		{
			ThrowIf.Argument.IsEmpty(domain, nameof(domain));
			return ExecuteListFunctionInternal<ProjectDomainStatisticsOverTime>(GET_PROJECT_STATISTICS_OVER_TIME_SP, GetDomainStatsDatabaseName(domain)).ToList();
		}

		public ProjectDomainPerformanceStatistics GetPerformanceStatsForDateRange(string domain, int seconds)
		{
			ThrowIf.Argument.IsEmpty(domain, nameof(domain));
			// A null result is replaced by an empty model, so this method does not return null.
			var stats = ExecuteSingleFunctionInternal<ProjectDomainPerformanceStatistics>(GET_PROJECT_PERFORMANCE_STATISTICS_SP, GetDomainStatsDatabaseName(domain), new { p_seconds = seconds });
			if (stats == null)
			{
				stats = new ProjectDomainPerformanceStatistics();
			}


			return stats;
		}

		public List<ProjectDomainAggregatedPerformanceStatistics> GetAggregatedPerformanceStats(string domain)
		{
			ThrowIf.Argument.IsEmpty(domain, nameof(domain));

			var result = ExecuteListFunctionInternal<ProjectDomainAggregatedPerformanceStatistics>(GET_PROJECT_AGGREGATED_PERFORMANCE_STATISTICS_SP, GetDomainStatsDatabaseName(domain));
			// A null from the helper is turned into an empty list.
			if (result == null)
			{
				return new List<ProjectDomainAggregatedPerformanceStatistics>();
			}

			return result.ToList();
		}

		/// <summary>
		/// Takes no domain, so it runs through GetList without a per-domain database name.
		/// </summary>
		public IEnumerable<ProjectLevelReportEntry> GetProjectLevelReport(Guid projectId)
		{
			return GetList<ProjectLevelReportEntry>(GET_PROJECT_LEVEL_REPORT_SP, new { p_project_id = projectId });
		}

		public LinkParserDomainStatistics GetLinkParserStatistics(string domain)
		{
			ThrowIf.Argument.IsEmpty(domain, nameof(domain));

			var row = ExecuteSingleFunctionInternal<LinkParserStatisticsRow>(
				GET_LINK_PARSER_STATISTICS_SP,
				GetDomainStatsDatabaseName(domain));

			return ToLinkParserDomainStatistics(row);
		}

		private static LinkParserDomainStatistics ToLinkParserDomainStatistics(LinkParserStatisticsRow row)
		{
			// The five mime type keys start at zero, so the dictionary has the same keys whether
			// or not a row came back; a null row leaves every counter at its default.
			var statistics = new LinkParserDomainStatistics
			{
				ReplacedByMimeType = new Dictionary<string, long>
				{
					["Docs"] = 0L,
					["Sheets"] = 0L,
					["Slides"] = 0L,
					["Folders"] = 0L,
					["Other"] = 0L
				}
			};

			if (row == null)
			{
				return statistics;
			}

			statistics.Scanned = row.Scanned;
			statistics.Mapped = row.Mapped;
			statistics.Replaced = row.Replaced;
			statistics.AlreadyReplaced = row.AlreadyReplaced;
			statistics.NoLinksUsers = row.NoLinksUsers;
			// Each Replaced column overwrites the zero under its fixed key.
			statistics.ReplacedByMimeType["Docs"] = row.ReplacedDocs;
			statistics.ReplacedByMimeType["Sheets"] = row.ReplacedSheets;
			statistics.ReplacedByMimeType["Slides"] = row.ReplacedSlides;
			statistics.ReplacedByMimeType["Folders"] = row.ReplacedFolders;
			statistics.ReplacedByMimeType["Other"] = row.ReplacedOther;
			return statistics;
		}
	}
}
