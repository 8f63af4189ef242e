namespace PoweredBy.Domain.Models.Scheduling;

/// <summary>
/// Schedules a run once the configuration named by CompletedConfigurationId reaches the given
/// completion percent.
/// </summary>
public class ScheduleByConfigurationCompletePercentModel : BaseScheduleModel
{
    /// <summary>
    /// Gets or sets complete configuration identifier.
    /// </summary>
    public Guid CompletedConfigurationId { get; set; }

    /// <summary>
    /// Gets or sets percent between 0 and 100.
    /// </summary>
    public int Percent { get; set; }
}
