using mireza.Migration.Core;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Imports calendars into Google: creates the user's calendars, then their events and the resource calendar.
    /// </summary>
    public interface IGoogleCalendarImporter
    {
        void RefreshCalendarList(bool useAdmin);

        void CreateCalendars(IUserStatistics userStatistics);

        void ProcessCalendars(IUserStatistics userStatistics);

        void ProcessResourceCalendar(IUserStatistics userStatistics);
    }
}
