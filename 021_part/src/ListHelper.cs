using System.Collections.Generic;

/// <summary>
/// List checks of the console. HasEntries tells whether a list that a source returned holds any entry
/// (false for null or empty), e.g. MigrationForm's Google user fetch.
/// </summary>
internal static class ListHelper
{
    public static bool HasEntries<T>(ICollection<T> list)
    {
        return list != null && list.Count > 0;
    }
}
