namespace PoweredBy.DataAccess.Models.DomainStatistics;

/// <summary>
/// Items and bytes migrated in a project at one point in time, for the progress-over-time chart
/// (mapped one to one onto the web's DomainStatisticsOverTimeModel).
/// </summary>
public class ProjectDomainStatisticsOverTime
{
    public DateTime Date { get; set; }
    public long Count { get; set; }
    public long Size { get; set; }
}
