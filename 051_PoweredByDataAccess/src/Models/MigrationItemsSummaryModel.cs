namespace PoweredBy.DataAccess.Models;

/// <summary>
/// Number of migration items of a configuration and how many of them are selected to migrate.
/// </summary>
public class MigrationItemsSummaryModel
{
    public int TotalCount { get; set; }
    public int MigrateCount { get; set; }
}
