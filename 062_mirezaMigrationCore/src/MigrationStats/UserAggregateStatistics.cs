/*
 * Plain data record with a parameterless constructor, holding a user's count and size totals for
 * one item type.
 */
using System.Xml.Serialization;

namespace mireza.Migration.Core.MigrationStats
{
    public class UserAggregateStatistics
    {
        public UserAggregateStatistics()
        {
        }

        public string UserId { get; set; }

        public int ItemType { get; set; }

        public long Count { get; set; }

        public long Size { get; set; }
    }
}
