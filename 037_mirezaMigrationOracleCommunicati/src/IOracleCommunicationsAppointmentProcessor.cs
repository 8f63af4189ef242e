using mireza.Migration.Core;
using System;

namespace mireza.Migration.Oracle.Communications
{
    /// <summary>
    /// Defines an interface for Oracle communications appointment file(s) related actions
    /// </summary>
    public interface IOracleCommunicationsAppointmentProcessor
    {
        /// <summary>
        /// Process one or more Appointments within a single ICS File.
        /// Imports each as a distinct calendar entry
        /// </summary>
        /// <param name="downloadUrl"></param>
        /// <param name="calendarName"></param>
        /// <param name="icsText"></param>
        void ProcessAppointment(string downloadUrl, string calendarName,  string icsText);

        /// <summary>
        /// Save Calendar Result
        /// </summary>
        /// <param name="calendar"></param>
        /// <param name="recordSuccessCount"></param>
        void SaveCalendarResult(InternalCalendar calendar, bool recordSuccessCount = true);

        /// <summary>
        /// Track Save Calendar Error
        /// </summary>
        /// <param name="calendar"></param>
        /// <param name="ex"></param>
        void SaveCalendarError(InternalCalendar calendar, Exception ex = null);
    }
}
