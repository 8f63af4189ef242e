/*
 * One point in a time series: a date with the item count and size recorded for it, as stored in
 * DomainStatisticsModel.StatsOverTime.
 */
using System;

namespace PoweredBy.Web.Models.DomainStatistics
{
    public class DomainStatisticsOverTimeModel
    {
        private DateTime _date;
        private long _count;
        private long _size;

        public DateTime Date { get => _date; set => _date = value; }
        public long Count { get => _count; set => _count = value; }
        public long Size { get => _size; set => _size = value; }
    }
}
