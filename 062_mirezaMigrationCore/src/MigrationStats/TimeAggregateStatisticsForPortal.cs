/*
 * Portal-facing holder for time-aggregated statistics kept in two lists, static and dynamic, both
 * created empty by the constructor. HasAny ORs IsAny checks on the two lists with
 * short-circuiting, so the dynamic list is checked only when the static one reports nothing.
 */
using System.Collections.Generic;
using mireza.Common;
using System.Xml.Serialization;

namespace mireza.Migration.Core.MigrationStats
{
    public class TimeAggregateStatisticsForPortal : StatisticsForPortalBase
    {
        public TimeAggregateStatisticsForPortal()
        {
            StaticItems = new List<TimeAggregateStatistics>();
            DynamicItems = new List<TimeAggregateStatistics>();
        }
        public List<TimeAggregateStatistics> StaticItems { get; set; }

        public List<TimeAggregateStatistics> DynamicItems { get; set; }

        public bool HasAny()
        {
            return StaticItems.IsAny() || DynamicItems.IsAny();
        }

    }
}
