namespace PoweredBy.DataAccess.Models.DomainStatistics;

/// <summary>
/// Totals of one migrated user: items, bytes and migration time (milliseconds).
/// </summary>
public class UserDomainStatisticsEntry
{
    public string UserId { get; set; }
    public long Count { get; set; }
    public long Size { get; set; }
    public long Duration { get; set; }
}
