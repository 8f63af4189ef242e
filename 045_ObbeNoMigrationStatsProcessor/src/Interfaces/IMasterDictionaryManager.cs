/*
 * An index of migrated items by key, giving each item's size and size position. The processor
 * checks it to tell new items from items whose size changed.
 */
namespace PoweredBy.MigrationStats.Processor.Interfaces
{
    public interface IMasterDictionaryManager
    {
        void Initialise(int itemsPerBucket = 0);
        void Add(long key, long size, long sizePosition);
        bool ContainsKey(long key);
        int Count();
        MigratedItemInfo Get(long key);
        void UpdateSize(long key, long size);
        bool FileCorrupt { get; set; }
    }
}
