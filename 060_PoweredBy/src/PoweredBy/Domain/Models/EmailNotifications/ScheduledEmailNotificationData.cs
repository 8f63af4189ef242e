/*
 * Holds the weekday send settings and the report flag for scheduled emails; Schedules starts as an
 * empty list, not null.
 */
namespace PoweredBy.Domain.Models.EmailNotifications
{
    public class ScheduledEmailNotificationData
    {
        public ScheduledEmailNotificationData() { }

        public bool GenerateMigrationReport { get; set; }
        public List<Schedule> Schedules { get; set; } = new List<Schedule>();

        public class Schedule
        {
            public Schedule() { }

            public DayOfWeek Day { get; set; }

            /// <summary>
            /// Pairs an hour number with a label, as 12 with "Noon" in the defaults.
            /// </summary>
            public KeyValuePair<int, string> Hour { get; set; }

            public bool Enable { get; set; }
        }
    }
}
