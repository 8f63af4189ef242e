namespace PoweredBy.DataAccess.Models;

/// <summary>
/// A top-level configuration of a project with its batch configurations; one that has children is
/// shown as a group.
/// </summary>
public class HierarchyConfigurationEntry : ExtendedConfigurationEntry
{
    public List<ChildConfigurationEntry> ChildConfigurations { get; set; } = new List<ChildConfigurationEntry>();
}
