namespace PoweredBy.MigrationStats;

/// <summary>
/// The legacy MigratedItemHistory.dat layout written by the stats processor: a 4-byte item count,
/// then one 16-byte entry per migrated item (8-byte hash key, 8-byte migrated size). A trailing
/// partial entry (an interrupted write) is skipped.
/// </summary>
internal static class MigratedItemDatFile
{
    private const int HeaderLength = 4;
    private const int EntryLength = 16;

    /// <summary>
    /// Streams the (hash key, size) entries of the file; a missing or empty file gives none.
    /// </summary>
    public static IEnumerable<(long HashKey, long MigratedSize)> ReadEntries(string path)
    {
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            yield break;
        }

        using (var stream = File.OpenRead(path))
        using (var reader = new BinaryReader(stream))
        {
            long length = stream.Length;
            if (length < HeaderLength)
            {
                yield break;
            }

            reader.ReadInt32(); // item count; the entries themselves are authoritative
            for (long position = HeaderLength; length - position >= EntryLength; position += EntryLength)
            {
                long hashKey = reader.ReadInt64();
                long migratedSize = reader.ReadInt64();
                yield return (hashKey, migratedSize);
            }
        }
    }
}
