/*
 * Pairs one page of migration items with a TotalCount for paging.
 */
using System.Collections.Generic;

namespace PoweredBy.DataAccess.Models.Paged
{
    public class MigrationItemPagedEntry : IPagedEntry<MigrationItem>
    {
        public int TotalCount { get; set; }
        public IList<MigrationItem> Items { get; set; }
    }
}
