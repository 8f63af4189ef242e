/*
 * Holds the count and total size for one item type. DomainStatisticsModel keeps two lists of
 * these, one for the size breakdown and one for the count breakdown.
 */
namespace PoweredBy.Web.Models.DomainStatistics
{
    public class ItemTypeStatisticsModel
    {
        private string _itemType;
        private long _count;
        private long _size;

        public string ItemType { get => _itemType; set => _itemType = value; }
        public long Count { get => _count; set => _count = value; }
        public long Size { get => _size; set => _size = value; }
    }
}
