using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain.Models.Statistics;
using PoweredBy.Domain.Utils;
using PoweredBy.Web.App_Start;
using PoweredBy.Web.Models.Common;
using PoweredBy.Web.Models.Statistics;

namespace PoweredBy.Web.Controllers.Connections
{
    /// <summary>
    /// The statistics page of a batch's live run and of one of its stored archives, read with a
    /// MigrationListQuery as MigrationQueryMapper fills it.
    /// </summary>
    public partial class ConnectionBatchesProgressController
    {
        /// <summary>
        /// The live run: totals from the migration service and the statistics database of the
        /// configuration, one page of users from the user statistics.
        /// </summary>
        private StatisticsViewModel GetStatisticsViewModelAsync(Guid configurationId, int archiveId, MigrationListQuery query)
        {
            var totalMigrationData = this.GetTotalMigrationDataModel(configurationId, this.getMigrationStateInfo(configurationId));
            int? pageSize = query.GetPageSize() > 0 ? query.GetPageSize() : (int?)null;
            var states = query.GetMigrationStates();
            var page = this.statisticMigrationRepository.GetMigrationItemsStatistics(configurationId.ToString(),
                pageSize, query.GetPageNumber(), query.GetSortField(), query.GetSortDirection(), query.GetSearchText(),
                states != null && states.Any() ? states : null);

            return new StatisticsViewModel
            {
                TotalMigrationData = totalMigrationData,
                Users = page.Items.Select(WebMappingProfile.MapUserStatisticsViewModel).ToList(),
                TotalRecords = page.Total,
                TotalDisplayRecords = page.TotalFiltered
            };
        }

        /// <summary>
        /// A stored archive: its totals and one page of its users. An archive is written once a run
        /// has ended, so its state is Completed.
        /// </summary>
        private StatisticsViewModel GetArchiveStatisticsViewModelAsync(Guid configurationId, int archiveId, MigrationListQuery query)
        {
            var states = query.GetMigrationStates();
            var archive = this.dataAccessDependencies.ArchiveStatisticMigrationRepository.GetArchiveMigration(archiveId,
                query.GetPageSize(), query.GetPageNumber(), query.GetSortField(), query.GetSortDirection(), query.GetSearchText(),
                states != null && states.Any() ? states : null);

            return ProgressController.ArchiveStatisticsViewModel(archive, archiveId, Dependencies.Mapper, this.prepareTotalStatisticEntry);
        }
    }
}
