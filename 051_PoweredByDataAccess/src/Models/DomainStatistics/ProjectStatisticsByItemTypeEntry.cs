namespace PoweredBy.DataAccess.Models.DomainStatistics;

/// <summary>
/// Count and size of the items of one item type migrated in a project (ItemType is the engine's
/// numeric item type: 0 mail, 1 appointments, 2 contacts ...).
/// </summary>
public class ProjectStatisticsByItemTypeEntry
{
    public int ItemType { get; set; }
    public long Count { get; set; }
    public long Size { get; set; }
}
