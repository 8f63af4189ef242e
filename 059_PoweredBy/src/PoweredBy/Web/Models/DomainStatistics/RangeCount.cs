/*
 * A count over a date range. The bounds are typed object, so any value, including null, can be
 * stored and callers must cast them.
 */
namespace PoweredBy.Web.Models.DomainStatistics
{
    public class RangeCount
    {
        private int _count;
        private object _startDate;
        private object _endDate;

        public int Count { get => _count; set => _count = value; }
        public object StartDate { get => _startDate; set => _startDate = value; }
        public object EndDate { get => _endDate; set => _endDate = value; }
    }
}
