/*
 * Describes a status and text filter whose static default turns on all four statuses and uses
 * empty search text.
 */
using System.Web;

namespace PoweredBy.Web.Models.Statistics
{
    public class StatisticsFilterModel
    {
        public static StatisticsFilterModel _empty;
        static StatisticsFilterModel()
        {
            _empty = new StatisticsFilterModel
            {
                Waiting = true,
                InProgress = true,
                Completed = true,
                Failed = true,
                TextSearch = string.Empty
            };
        }
        /// <summary>
        /// A new instance starts with every flag false and TextSearch null, which differs from
        /// Empty.
        /// </summary>
        public StatisticsFilterModel() { }

        /// <summary>
        /// Returns the same instance on each call, so changing its properties changes it for every
        /// caller.
        /// </summary>
        public static StatisticsFilterModel Empty
        {
            get { return _empty; }
        }

        public bool Waiting { get; set; }
        public bool InProgress { get; set; }
        public bool Completed { get; set; }
        public bool Failed { get; set; }
        public string TextSearch { get; set; }
    }
}
