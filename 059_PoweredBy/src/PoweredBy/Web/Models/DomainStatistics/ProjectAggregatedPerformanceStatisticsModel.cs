/*
 * One dated performance point for a project. Count and size are decimals here, not the long values
 * used in DomainStatisticsOverTimeModel.
 */
using System;

namespace PoweredBy.Web.Models.DomainStatistics
{
    public class ProjectAggregatedPerformanceStatisticsModel
    {
        private DateTime _statDate;
        private decimal _count;
        private decimal _size;

        public DateTime StatDate { get => _statDate; set => _statDate = value; }
        public decimal Count { get => _count; set => _count = value; }
        public decimal Size { get => _size; set => _size = value; }
    }
}
