/*
 * Pairs a process state string with a summary statistic object; nothing here derives either value.
 */
using PoweredBy.Domain.Models.Statistics;
using System.Web;

namespace PoweredBy.Web.Models.Statistics
{
    public class ShortStatisticsModel
    {
        public ShortStatisticsModel() { }

        public string ProcessState { get; set; }

        public SummaryStatistic Summary { get; set; }
    }
}
