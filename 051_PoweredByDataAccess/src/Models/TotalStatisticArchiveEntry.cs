namespace PoweredBy.DataAccess.Models;

/// <summary>
/// The totals row of a configuration as kept in an archive ("TotalStatisticsArchive").
/// </summary>
public class TotalStatisticArchiveEntry : TotalStatisticEntry
{
}
