using MelveVia.Grpc.Common.Models.Enums;

namespace PoweredBy.DataAccess.Models;

/// <summary>
/// The schedule of a configuration: its kind (stored as smallint) and the kind's settings as JSON
/// (for example a ScheduleByDateTimeModel).
/// </summary>
public class MigrationSchedulingEntry
{
    public Guid ConfigurationId { get; set; }
    public ScheduleType ScheduleType { get; set; }
    public string Data { get; set; }
}
