/*
 * One page of migration items with total and filtered counts; Items starts as an empty list.
 */
using System.Collections.Generic;

namespace PoweredBy.DataAccess.Models;

public class PagedMigrationItemResult
{
    public IEnumerable<MigrationItem> Items { get; set; } = new List<MigrationItem>();
    public int TotalCount { get; set; }
    public int TotalFilteredCount { get; set; }
}
