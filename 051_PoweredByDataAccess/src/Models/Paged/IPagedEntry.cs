/*
 * Pairs a list of items with a total count, as for one page of results.
 */
using System.Collections.Generic;

namespace PoweredBy.DataAccess.Models.Paged
{
    public interface IPagedEntry<T>
    {
        int TotalCount { get; }

        IList<T> Items { get; }
    }
}
