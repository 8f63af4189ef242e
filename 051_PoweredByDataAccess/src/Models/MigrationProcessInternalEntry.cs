namespace PoweredBy.DataAccess.Models;

/// <summary>
/// A running migration as the primary service keeps it to recover after a restart: the start
/// request (MigrationData, serialized) and when the migration actually started.
/// </summary>
public class MigrationProcessInternalEntry
{
    public string Id { get; set; }
    public string MigrationData { get; set; }
    public DateTime? MigrationStartDate { get; set; }
}
