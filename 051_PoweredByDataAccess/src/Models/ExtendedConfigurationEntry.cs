namespace PoweredBy.DataAccess.Models;

/// <summary>
/// A configuration as the project page lists it: with its number of archived runs, whether it is
/// new, and its schedule (null when it has none).
/// </summary>
public class ExtendedConfigurationEntry : ConfigurationEntry
{
    public bool IsNew { get; set; }
    public int Archive { get; set; }
    public MigrationSchedulingEntry ScheduleEntry { get; set; }
}
