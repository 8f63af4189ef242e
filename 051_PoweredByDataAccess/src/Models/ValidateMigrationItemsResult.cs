namespace PoweredBy.DataAccess.Models;

/// <summary>
/// Outcome of checking a configuration's migration items before a start: whether any item is to
/// be migrated, the names that occur more than once, and the multi-source accounts whose items
/// are of different types.
/// </summary>
public class ValidateMigrationItemsResult
{
    public bool HasItemsToMigrate { get; set; }
    public List<string> DuplicateItems { get; set; } = new List<string>();
    public List<string> MultipleSourceAccountsWithMismatchedTypes { get; set; } = new List<string>();
}
