namespace mireza.Migration.Exchange
{
    /// <summary>
    /// Pattern type specific structure.
    /// </summary>
    public class PatternTypeSpecificStruct
    {
        /// <summary>
        /// Gets or sets week recurrence pattern (if applicable).
        /// </summary>
        public byte WeekRecurrencePattern;

        /// <summary>
        /// Gets or sets month recurrence pattern (if applicable.
        /// </summary>
        public uint MonthRecurrencePattern;

        /// <summary>
        /// Gets or sets month nth recurrence pattern day of the week.
        /// </summary>
        public byte MonthNthRecurrencePatternDayOfWeek;

        /// <summary>
        /// Gets or sets month nth recurrence pattern N.
        /// </summary>
        public uint MonthNthRecurrencePatternN;
    }
}
