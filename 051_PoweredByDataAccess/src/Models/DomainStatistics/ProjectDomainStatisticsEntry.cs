namespace PoweredBy.DataAccess.Models.DomainStatistics;

/// <summary>
/// Project totals of a domain migration: count and size per item type, and the total migration
/// time in seconds.
/// </summary>
public class ProjectDomainStatisticsEntry
{
    public long Duration { get; set; }
    public List<ProjectStatisticsByItemTypeEntry> Statistics { get; set; }
}
