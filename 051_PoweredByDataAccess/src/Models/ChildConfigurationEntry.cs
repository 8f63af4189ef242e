namespace PoweredBy.DataAccess.Models;

/// <summary>
/// A batch configuration under a parent configuration (ParentId), with its archived runs.
/// </summary>
public class ChildConfigurationEntry : ConfigurationEntry
{
    public int Archive { get; set; }

    /// <summary>The batch has a schedule of its own (set by GetHierarchyConfigurations).</summary>
    public bool Scheduled { get; set; }
}
