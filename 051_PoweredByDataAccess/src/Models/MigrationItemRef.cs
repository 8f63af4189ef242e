/*
 * Pairs a migration item's id with its import name, which defaults to empty.
 */
namespace PoweredBy.DataAccess.Models;

public class MigrationItemRef
{
    public int Id { get; set; }
    public string ImportName { get; set; } = string.Empty;
}
