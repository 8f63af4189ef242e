namespace PoweredBy.DataAccess.Models;

/// <summary>
/// The stored item results of an archived run: when they were written and their content as a
/// stream (the repository reads the bytes into memory).
/// </summary>
public class MigrationResultEntry
{
    public int Id { get; set; }
    public int ArchiveId { get; set; }
    public DateTime Date { get; set; }
    public Stream Results { get; set; }
}
