/*
 * Bundles the data for a project statistics view: portal and domain statistics, an estimate and a
 * total duration, plus a flag that selects the new view. All references stay null until set.
 */
namespace PoweredBy.Web.Models.DomainStatistics
{
    public class ProjectStatisticsModel
    {
        private PortalStatisticsModel _portalStats;
        private DomainStatisticsModel _domainStats;
        /// <summary>
        /// The explicit false is the same as the bool default, so the flag stays off unless a
        /// caller sets it.
        /// </summary>
        private bool _showNewProjectStatsView = false;
        private CalculatedEstimateModel _estimate;
        private MigrationTotalDuration _totalDuration;

        public PortalStatisticsModel PortalStats { get => _portalStats; set => _portalStats = value; }
        public DomainStatisticsModel DomainStats { get => _domainStats; set => _domainStats = value; }
        public bool ShowNewProjectStatsView { get => _showNewProjectStatsView; set => _showNewProjectStatsView = value; }
        public CalculatedEstimateModel Estimate { get => _estimate; set => _estimate = value; }
        public MigrationTotalDuration TotalDuration { get => _totalDuration; set => _totalDuration = value; }
    }
}
