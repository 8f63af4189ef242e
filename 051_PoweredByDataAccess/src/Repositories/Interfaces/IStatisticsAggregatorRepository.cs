/*
 * Aggregated statistics per domain: merging incoming items, reading time and user aggregates for
 * the portal, and recording when each was last sent.
 */
using mireza.Migration.Core;
using PoweredBy.DataAccess.Models.DomainStatistics;
using mireza.Migration.Core.MigrationStats;

namespace PoweredBy.DataAccess.Repositories.Interfaces
{
    public interface IStatisticsAggregatorRepository
    {
        void Merge(string domain, List<AggregateStatistics> items);
        void MergeLinkParserStats(string domain, Guid configurationId, List<UserLinkParserStatisticsEntry> items);
        TimeAggregateStatisticsForPortal GetTimeAggregateStatisticsForPortal(string domain);
        UserAggregateStatisticsForPortal GetUserAggregateStatisticsForPortal(string domain);
        void UpdateTimeAggregateStatisticsLastSendDate(string domain, DateTime date);
        /// <summary>
        /// userIds limits the update to those users. date is optional here, unlike in the
        /// time-aggregate update, which requires one.
        /// </summary>
        void UpdateUserAggregateStatisticsLastSendDate(string domain, List<string> userIds, DateTime? date = null);
    }
}
