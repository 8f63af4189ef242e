using mireza.Migration.Core;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Exports a user's Google calendars; the task exporter reads the main calendar's time zone from it.
    /// </summary>
    public interface IGoogleCalendarExporter
    {
        string GetMainCalendarTimezone();

        void ProcessCalendars(UserStatistics userStatistics);

        void ProcessResourceCalendar(UserStatistics userStatistics);
    }
}
