/*
 * Read-only statistics for a migration domain: user statistics that can be paged, filtered and
 * sorted, per-user and project details, and figures over time. It also gives performance and link
 * parser statistics, and a project-level report keyed by project id.
 */
using PoweredBy.DataAccess.Models.DomainStatistics;
using mireza.Migration.Core;

namespace PoweredBy.DataAccess.Repositories.Interfaces;

public interface IDomainStatisticsRepository
{
    /// <summary>
    /// Paging uses pageSize and pageNumber. Sorting defaults to UserId ascending, and filter is
    /// optional.
    /// </summary>
    UsersDomainStatisticsModel Get(string domain, int pageSize, int pageNumber, string filter = null,
        string sortColumn = "UserId",
        string sortOrder = "ASC");
    UsersDomainStatisticsModel GetUsersDomainStatisticsFull(string domain);

    List<DetailsUserDomainStatisticsEntry> GetDetails(string domain, string userId);
    ProjectDomainStatisticsEntry GetProjectDetails(string domain);

    List<ProjectDomainStatisticsOverTime> GetStatsOverTime(string domain);
    ProjectDomainPerformanceStatistics GetPerformanceStatsForDateRange(string domain, int seconds);
    List<ProjectDomainAggregatedPerformanceStatistics> GetAggregatedPerformanceStats(string domain);

    IEnumerable<ProjectLevelReportEntry> GetProjectLevelReport(Guid projectId);

    LinkParserDomainStatistics GetLinkParserStatistics(string domain);
}
