/// <summary>
/// Hands out an untyped ICursor, which IItemSource extends with a typed enumerator.
/// </summary>
internal interface ICursorSource
{
    ICursor GetCursor();
}
