namespace mireza.Migration.Oracle.Communications.Models
{
    /// <summary>
    /// ICalendarElement Type
    /// </summary>
    public enum ICalendarElement
    {
        /// <summary>
        /// The Main Calendar Event
        /// </summary>
        VEVENT = 0,

        /// <summary>
        /// Time for the Events
        /// </summary>
        VTIMEZONE = 1,

        /// <summary>
        /// Alarm
        /// </summary>
        VALARM = 2,
    }
}
