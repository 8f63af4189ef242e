using System;
using System.Linq;
using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain.Models.Statistics;
using PoweredBy.Domain.Utils;
using PoweredBy.Web.App_Start;
using PoweredBy.Web.Models.Common;
using PoweredBy.Web.Models.Statistics;

namespace PoweredBy.Web.Controllers
{
	/// <summary>
	/// The statistics pages of the live run and of a stored archive, and the resource keys of the
	/// "nothing found" answers.
	/// </summary>
	public partial class ProgressController
	{
		/// <summary>
		/// Resource keys, not display text; they are localized when the notification is rendered.
		/// </summary>
		private string NothingFoundTitleKey
		{
			get { return "Statistics.NothingFound_Title"; }
		}
		private string NothingFoundMessageKey
		{
			get { return "Statistics.NothingFound_Content"; }
		}
		private string StatisticsLoadErrorKey
		{
			get { return "Statistics.LoadError_Content"; }
		}

		/// <summary>
		/// The live run: totals from the migration service and the statistics database of the
		/// configuration, one page of users from the user statistics.
		/// </summary>
		private StatisticsViewModel GetStatisticsViewModel(MigrationDataTableParameters parameters)
		{
			var query = GetParsedMigrationDataTableParameters(parameters);
			string applicationName = parameters.ConfigurationId.ToString();
			var totalMigrationData = GetTotalMigrationDataModel(parameters.ConfigurationId, GetMigrationStateInfo(parameters.ConfigurationId));
			int? pageSize = query.GetDisplayLength() > 0 ? query.GetDisplayLength() : (int?)null;
			var page = _dataAccessDependencies.StatisticMigrationRepository.GetMigrationItemsStatistics(applicationName,
				pageSize, query.GetPageIndex() + 1, query.GetSortColumn(), query.GetSortDirection(), query.GetSearchText(),
				query.GetMigrationStates().Any() ? query.GetMigrationStates() : null);

			return new StatisticsViewModel
			{
				TotalMigrationData = totalMigrationData,
				Users = page.Items.Select(WebMappingProfile.MapUserStatisticsViewModel).ToList(),
				TotalRecords = page.Total,
				TotalDisplayRecords = page.TotalFiltered
			};
		}

		/// <summary>
		/// A stored archive: its totals and one page of its users. An archive is only written once a
		/// run has ended, so its state is Completed.
		/// </summary>
		private StatisticsViewModel GetArchiveStatisticsViewModel(MigrationDataTableParameters parameters)
		{
			var query = GetParsedMigrationDataTableParameters(parameters);
			var archive = _dataAccessDependencies.ArchiveStatisticMigrationRepository.GetArchiveMigration(parameters.ArchiveId,
				query.GetDisplayLength(), query.GetPageIndex() + 1, query.GetSortColumn(), query.GetSortDirection(), query.GetSearchText(),
				query.GetMigrationStates().Any() ? query.GetMigrationStates() : null);

			return ArchiveStatisticsViewModel(archive, parameters.ArchiveId, _dependencies.Mapper, CalculatePercentages);
		}

		/// <summary>
		/// A stored archive's page: its totals (percentages filled by the given method) and users.
		/// </summary>
		internal static StatisticsViewModel ArchiveStatisticsViewModel(ArchiveMigrationEntry archive, int archiveId, AutoMapper.IMapper mapper,
			Action<TotalStatisticsData, TotalStatisticEntry> calculatePercentages)
		{
			TotalStatisticEntry total = archive.TotalStatistic ?? new TotalStatisticEntry();
			var totalMigrationData = new TotalMigrationDataModel
			{
				ProcessState = MigrationSummaryUtil.MapMigrationProcessState(MigrationProcessState.Completed, StopReason.None),
				MigrationProcessState = MigrationProcessState.Completed,
				ArchiveId = archiveId,
				TotalStatistics = mapper.Map<TotalStatisticsData>(total)
			};
			calculatePercentages(totalMigrationData.TotalStatistics, total);
			if (archive.Archive != null)
			{
				totalMigrationData.TotalStatistics.Summary = new SummaryStatistic
				{
					StartTime = archive.Archive.StartDate.ToLocalTime(),
					EndTime = archive.Archive.CompletedDate.GetValueOrDefault().ToLocalTime(),
					RunningTime = MigrationSummaryUtil.BuildRunningTime(archive.Archive.StartDate, archive.Archive.CompletedDate)
				};
			}

			return new StatisticsViewModel
			{
				TotalMigrationData = totalMigrationData,
				Users = (archive.Items ?? new System.Collections.Generic.List<UserStatisticArchiveEntry>())
					.Select(WebMappingProfile.MapUserStatisticsViewModel).ToList(),
				TotalRecords = archive.Total,
				TotalDisplayRecords = archive.TotalFiltered
			};
		}
	}
}
