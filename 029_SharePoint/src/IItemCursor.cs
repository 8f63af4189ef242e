/// <summary>
/// Typed cursor whose new Current hides ICursor's object-returning version and which also adds
/// Close.
/// </summary>
internal interface IItemCursor<T> : ICursor, ICloseable
{
    new T Current();
}
