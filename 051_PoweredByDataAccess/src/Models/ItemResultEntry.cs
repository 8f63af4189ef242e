/*
 * Result of one migrated item: its id, user, detailed type, code, reason and details.
 */
namespace PoweredBy.DataAccess.Models;

public class ItemResultEntry
{
    public string DetailedType { get; set; }
    public int Code { get; set; }
    public string Id { get; set; }
    public string Reason { get; set; }
    public string Details { get; set; }
    public string UserId { get; set; }
}
