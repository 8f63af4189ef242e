/*
 * Moves a scheduled time forward by its repeat interval until it is no earlier than the current
 * UTC time.
 */
using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.Common.Models;

namespace PoweredBy.Domain.Utils
{
    public class ScheduleMigrationUtil
    {
        public static DateTime GetNextMigrationScheduleDateTime(DateTime scheduleDateTime,
            ScheduleRepeatType repeateType)
        {
            Func<DateTime, DateTime> GetNextDateTime = null;

            switch (repeateType)
            {
                case ScheduleRepeatType.Hourly:
                    GetNextDateTime = x => x.AddHours(1);
                    break;
                case ScheduleRepeatType.Daily:
                    GetNextDateTime = x => x.AddDays(1);
                    break;
                case ScheduleRepeatType.Weekly:
                    GetNextDateTime = x => x.AddDays(7);
                    break;
                case ScheduleRepeatType.Monthly:
                    GetNextDateTime = x => x.AddMonths(1);
                    break;
                default:
                    // Any other repeat type throws before the loop, so the step used below is
                    // always set.
                    throw new NotSupportedException($"Repeat Type '{repeateType.ToString("G")}' is not supported");
            }

            // A time already in the future is returned as it is; a daily 08:00 slot with now at
            // 10:30 UTC steps once, to 08:00 the next day. The comparison ignores Kind, so a local
            // time is compared as if it were UTC.
            while (scheduleDateTime < DateTime.UtcNow)
            {
                scheduleDateTime = GetNextDateTime!(scheduleDateTime);
            }

            return scheduleDateTime;
        }
    }
}
