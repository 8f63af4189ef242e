/*
 * Holds one user's figures for a single item type: a count, a size as both a string and raw bytes,
 * and a display name.
 */
using mireza.Migration.Core;

namespace PoweredBy.Web.Models.DomainStatistics {
    public class UserDetailedDomainStatisticsModel {
        public string UserId { get; set; }
        public string Name { get; set; }
        public long Count { get; set; }
        public string Size { get; set; }
        public long SizeByte { get; set; }
        public MessageType ItemType { get; set; }
    }
}
