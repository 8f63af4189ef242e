namespace PoweredBy.DataAccess.Models.DomainStatistics;

/// <summary>
/// Items and bytes migrated in a project per aggregation period (StatDate is the period start).
/// </summary>
public class ProjectDomainAggregatedPerformanceStatistics
{
    public DateTime StatDate { get; set; }
    public long Count { get; set; }
    public long Size { get; set; }
}
