/*
 * Filter for a page of item details: sort column and optional direction, page start and length,
 * search text defaulting to empty, and the status, operation and parallel type to match.
 */
using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.Common.Models;
using static mireza.Migration.Core.ItemResult;

namespace PoweredBy.DataAccess.Models;

public class MigrationItemsDetailsFilter
{
    public string SortingColumn { get; set; }
    public SortDirection? SortDirection { get; set; }
    public int PageStart { get; set; }
    public int PageLength { get; set; }
    public string SearchDetails { get; set; } = string.Empty;
    public MigrationResultType MigrationItemStatus { get; set; }
    public OperationType ItemResultOperationType { get; set; }
    public ParallelMigrationType ParallelMigrationType { get; set; }
}
