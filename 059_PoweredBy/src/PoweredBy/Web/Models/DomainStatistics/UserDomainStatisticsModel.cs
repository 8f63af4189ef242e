/*
 * Holds one user's migration totals, with size and duration each kept as a raw number and as a
 * preformatted string.
 */
namespace PoweredBy.Web.Models.DomainStatistics {
    public class UserDomainStatisticsModel {
        public UserDomainStatisticsModel() {
        }

        public string UserId { get; set; }
        public long Size { get; set; }
        public long Count { get; set; }
        public long Duration { get; set; }
        public string SizeFormatted { get; set; }
        public string DurationFormatted { get; set; }
    }
}
