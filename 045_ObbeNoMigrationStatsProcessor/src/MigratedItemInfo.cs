/*
 * Holds one item's size and the file offset where that size is stored.
 */
namespace PoweredBy.MigrationStats
{
    public class MigratedItemInfo
    {
        public long Size { get; set; }

        public long SizePosition { get; set; }
    }
}
