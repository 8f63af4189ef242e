/// <summary>
/// Cursor source whose GetEnumerator returns a typed, closeable IItemCursor.
/// </summary>
internal interface IItemSource<T> : ICursorSource
{
    IItemCursor<T> GetEnumerator();
}
