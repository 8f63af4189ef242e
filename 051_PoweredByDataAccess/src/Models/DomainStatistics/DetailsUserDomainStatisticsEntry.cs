namespace PoweredBy.DataAccess.Models.DomainStatistics;

/// <summary>
/// Count and size of one item type migrated for one user.
/// </summary>
public class DetailsUserDomainStatisticsEntry
{
    public string UserId { get; set; }
    public int ItemType { get; set; }
    public long Count { get; set; }
    public long Size { get; set; }
}
