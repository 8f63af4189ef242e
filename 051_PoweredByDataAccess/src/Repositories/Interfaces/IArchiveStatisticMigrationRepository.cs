/*
 * Contract for archived migration runs of a configuration: create one; fetch the latest, one by
 * configuration and id, or one by id alone; and count, page, relabel and delete them. It also
 * gives per-user and total statistics, parallel statistics and per-project lookups. A second group
 * pages, counts, writes and marks archived item results for one archive, and prunes old ones down
 * to a maximum number of runs.
 */
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;
using PoweredBy.Common.Models;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Models.Paged;
using System;
using System.Collections.Generic;

namespace PoweredBy.DataAccess.Repositories.Interfaces
{
    public interface IArchiveStatisticMigrationRepository
    {
        ActionResult<int> CreateArchive(ArchiveEntry entry);

        ArchiveEntry GetLatestArchive(Guid configurationId);
        ArchiveEntry GetArchive(Guid configurationId, int archiveId);
        ArchiveEntry GetArchiveById(int archiveId);
        int GetArchiveCount(Guid configurationId);
		/// <summary>
		/// Paging, sorting and text filtering come as parameters; filter and states are optional
		/// and default to null.
		/// </summary>
		ArchiveMigrationEntry GetArchiveMigration(int archiveId, int pageSize, int pageNumber, string sortColumn, SortDirection sortDirection, string filter = null, List<MigrationState> states = null);

		List<ParallelStatsArchiveEntry> GetParallelStatistics(int archiveId, List<string> userIds);

		IList<ArchiveEntry> GetAll(Guid configurationId);

        IList<ArchiveEntry> GetByProjectId(Guid projectId);

        IList<UserStatisticArchiveEntry> GetUserStatistics(Guid configurationId, int archiveId);

        TotalStatisticArchiveEntry GetTotalStatistics(Guid configurationId, int archiveId);

        void DeleteArchive(int archiveId);

        List<ArchiveMigrationDurationsEntry> GetOverallMigrationTimeForProject(Guid projectId);

        IPagedEntry<ArchiveEntry> GetPaged(Guid configurationId, int pageNumber, int pageSize);

        void UpdateLabel(int archiveId, string labelValue);

        void DeleteArchivesForConfiguration(Guid configurationId);

        // === Item Result Archiving ===

        IList<ItemResultArchiveEntry> GetItemResults(int archiveId, int pageNumber, int pageSize, int? operation = null, string[] detailedTypes = null, string[] excludedDetailedTypes = null, int[] codes = null, string userId = null, string search = null, string sortColumn = null, SortDirection sortDirection = SortDirection.ASC);

        /// <summary>
        /// Takes the same filter parameters as GetItemResults but no paging or sorting arguments.
        /// </summary>
        int GetItemResultsCount(int archiveId, int? operation = null, string[] detailedTypes = null, string[] excludedDetailedTypes = null, int[] codes = null, string userId = null, string search = null);

        void WriteItemResultsToArchive(int archiveId, IList<ItemResultArchiveEntry> items);

        void MarkItemResultsArchived(int archiveId);

        int CleanupOldItemResultArchives(Guid configurationId, int maxRunsToKeep);
    }
}
