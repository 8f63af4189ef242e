/*
 * Portal statistics holder that wraps a list of per-user aggregate records; the constructor starts
 * Items as an empty list rather than null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace mireza.Migration.Core.MigrationStats
{
    public class UserAggregateStatisticsForPortal : StatisticsForPortalBase
    {
        public UserAggregateStatisticsForPortal()
        {
            Items = new List<UserAggregateStatistics>();
        }

        public List<UserAggregateStatistics> Items { get; set; }
    }
}
