/*
 * Stored result of one item in an archive: item and user, detailed type, operation, result code
 * with reason and details, and processing time. OperationType comes from the core ItemResult type
 * via a static using.
 */
using System;
using static mireza.Migration.Core.ItemResult;

namespace PoweredBy.DataAccess.Models;

public class ItemResultArchiveEntry
{
    public long Id { get; set; }
    public int ArchiveId { get; set; }
    public string ItemId { get; set; } = string.Empty;
    public string UserId { get; set; } = string.Empty;
    public string DetailedType { get; set; } = string.Empty;
    public OperationType Operation { get; set; }
    public int Code { get; set; }
    public string Reason { get; set; }
    public string Details { get; set; }
    public DateTime ProcessedAt { get; set; }
}
