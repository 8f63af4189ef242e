namespace PoweredBy.DataAccess.Models.DomainStatistics;

/// <summary>
/// Migration throughput of a project over a recent period.
/// </summary>
public class ProjectDomainPerformanceStatistics
{
    public double AverageItemsSec { get; set; }
    public double AverageBytesSec { get; set; }
}
