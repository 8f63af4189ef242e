namespace PoweredBy.Domain.Models.EmailNotifications;

/// <summary>
/// Hours of the day used by the notification schedules.
/// </summary>
public static class JobExecutionTime
{
    /// <summary>
    /// The hour a notification schedule starts at when none is chosen: noon, as in the default
    /// weekly schedule.
    /// </summary>
    public static readonly KeyValuePair<int, string> DefaultStart = new KeyValuePair<int, string>(12, "Noon");
}
