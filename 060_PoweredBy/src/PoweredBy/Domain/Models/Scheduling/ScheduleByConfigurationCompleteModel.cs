namespace PoweredBy.Domain.Models.Scheduling;

/// <summary>
/// Schedules a run to start once the configuration named by CompletedConfigurationId has completed.
/// </summary>
public class ScheduleByConfigurationCompleteModel : BaseScheduleModel
{
    /// <summary>
    /// Gets or sets complete configuration identifier.
    /// </summary>
    public Guid CompletedConfigurationId { get; set; }
}
