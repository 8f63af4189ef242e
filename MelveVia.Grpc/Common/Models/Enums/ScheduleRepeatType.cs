namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary>
    /// ScheduleRepeatType as the callers of the gRPC channel use it.
    /// </summary>
    public enum ScheduleRepeatType
    {
        Daily,
        Hourly,
        Monthly,
        None,
        Once,
        Weekly
    }
}
