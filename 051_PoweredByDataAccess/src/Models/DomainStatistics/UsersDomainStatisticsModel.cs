namespace PoweredBy.DataAccess.Models.DomainStatistics;

/// <summary>
/// One page of per-user statistics and the number of users over all pages.
/// </summary>
public class UsersDomainStatisticsModel
{
    public int TotalCount { get; set; }
    public List<UserDomainStatisticsEntry> Items { get; set; } = new List<UserDomainStatisticsEntry>();
}
