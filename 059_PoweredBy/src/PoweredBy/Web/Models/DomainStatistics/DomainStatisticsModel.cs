/*
 * Aggregates statistics for a domain: total size and count, average throughput, size and count
 * breakdowns by item type, counts and sizes over time, and per-date performance figures. The
 * constructor creates every list empty, so callers can add to them and views can loop over them
 * without null checks. The setters still accept null, which replaces a list.
 */
using System.Collections.Generic;

namespace PoweredBy.Web.Models.DomainStatistics
{
    public class DomainStatisticsModel
    {
        private long _totalDataSize;
        private long _totalCount;
        private double _averageItemsSec;
        /// <summary>
        /// This per-second byte average is separate from the kilobyte-based average in DomainInfo,
        /// and no conversion happens between the two.
        /// </summary>
        private double _averageBytesSec;
        private List<ItemTypeStatisticsModel> _sizeItemTypeStats;
        private List<ItemTypeStatisticsModel> _countItemTypeStats;
        private List<DomainStatisticsOverTimeModel> _statsOverTime;
        private List<ProjectAggregatedPerformanceStatisticsModel> _performanceStats;

        public DomainStatisticsModel()
        {
            // Assigning through the setters gives the same result as assigning the fields, because
            // the setters only store the value.
            SizeItemTypeStats = new List<ItemTypeStatisticsModel>();
            CountItemTypeStats = new List<ItemTypeStatisticsModel>();
            StatsOverTime = new List<DomainStatisticsOverTimeModel>();
            PerformanceStats = new List<ProjectAggregatedPerformanceStatisticsModel>();
        }
        public long TotalDataSize { get => _totalDataSize; set => _totalDataSize = value; }
        public long TotalCount { get => _totalCount; set => _totalCount = value; }
        public double AverageItemsSec { get => _averageItemsSec; set => _averageItemsSec = value; }
        public double AverageBytesSec { get => _averageBytesSec; set => _averageBytesSec = value; }
        public List<ItemTypeStatisticsModel> SizeItemTypeStats { get => _sizeItemTypeStats; set => _sizeItemTypeStats = value; }
        public List<ItemTypeStatisticsModel> CountItemTypeStats { get => _countItemTypeStats; set => _countItemTypeStats = value; }
        public List<DomainStatisticsOverTimeModel> StatsOverTime { get => _statsOverTime; set => _statsOverTime = value; }

        public List<ProjectAggregatedPerformanceStatisticsModel> PerformanceStats { get => _performanceStats; set => _performanceStats = value; }
    }
}
