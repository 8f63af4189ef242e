namespace PoweredBy.Common.Models
{
    /// <summary>
    /// Sort order of a result page; None leaves the store's order. Ascending, Descending and ASC
    /// are the other names callers give the same orders.
    /// </summary>
    public enum SortDirection
    {
        Asc,
        Desc,
        None,

        Ascending = Asc,
        Descending = Desc,
        ASC = Asc
    }
}
