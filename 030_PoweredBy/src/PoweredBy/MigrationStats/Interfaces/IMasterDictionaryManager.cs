/*
 * Contract for a long-keyed store of item sizes, with add, lookup, count, size update and a
 * Disabled switch.
 */
namespace PoweredBy.MigrationStats.Interfaces;

public interface IMasterDictionaryManager
{
    bool Disabled { get; set; }

    void Initialise();

    void Add(long key, long size);

    bool ContainsKey(long key);

    int Count();

    MigratedItemInfo? Get(long key);

    void UpdateSize(long key, long size);
}
