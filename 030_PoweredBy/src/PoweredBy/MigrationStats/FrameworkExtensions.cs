namespace PoweredBy.MigrationStats;

/// <summary>
/// Members that .NET Core has on Dictionary and KeyValuePair and .NET Framework 4.8 lacks, with
/// the same behaviour, for the statistics classes of this namespace.
/// </summary>
internal static class FrameworkExtensions
{
    /// <summary>
    /// Adds the entry unless the key is present; returns whether it was added.
    /// </summary>
    public static bool TryAdd<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
    {
        if (dictionary.ContainsKey(key))
        {
            return false;
        }

        dictionary.Add(key, value);
        return true;
    }

    public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
    {
        key = pair.Key;
        value = pair.Value;
    }
}
