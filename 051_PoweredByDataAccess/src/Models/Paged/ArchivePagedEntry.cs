/*
 * Pairs one page of archive entries with a TotalCount for paging.
 */
using System.Collections.Generic;

namespace PoweredBy.DataAccess.Models.Paged
{
    public class ArchivePagedEntry:IPagedEntry<ArchiveEntry>
    {
        public int TotalCount { get; set; }
        public IList<ArchiveEntry> Items { get; set; }
    }
}
