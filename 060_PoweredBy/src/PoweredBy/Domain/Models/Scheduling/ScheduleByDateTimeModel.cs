using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.Common.Models;

namespace PoweredBy.Domain.Models.Scheduling;

/// <summary>
/// Schedules a run at ScheduleOn, with RepeatType deciding whether and how the run repeats.
/// </summary>
public class ScheduleByDateTimeModel : BaseScheduleModel
{
    /// <summary>
    /// Gets or sets schedule date time.
    /// </summary>
    public DateTime ScheduleOn { get; set; }

    /// <summary>
    /// Gets or sets the repeat type of the request.
    /// </summary>
    public ScheduleRepeatType RepeatType { get; set; }
}
