/*
 * A list of item results with a total count; the list starts empty.
 */
using System.Collections.Generic;

namespace PoweredBy.DataAccess.Models;

public class MigrationDetailsFilteredResult
{
    public int TotalCount { get; set; }
    public List<ItemResultEntry> MigrationItemDetails = new List<ItemResultEntry>();
}
