namespace PoweredBy.DataAccess.Models;

/// <summary>
/// One snapshot of a running migration process: users in progress, export, import and
/// throughput rates (current and average) and the sizes moved so far.
/// </summary>
public class MigrationProcessHistoryEntry
{
    public int Id { get; set; }
    public string MigrationProcessId { get; set; }
    public DateTime Date { get; set; }
    public long CurrentUsers { get; set; }
    public double CurrentExport { get; set; }
    public double CurrentImport { get; set; }
    public long CurrentThroughput { get; set; }
    public double AverageExport { get; set; }
    public double AverageImport { get; set; }
    public long AverageThroughput { get; set; }
    public long TotalSizeExported { get; set; }
    public long TotalSizeImported { get; set; }
}
