/*
 * Plain holder of four recurrence-pattern values for week, month and nth-day-of-week patterns,
 * with no behavior.
 */
namespace mireza.Migration.Core
{
    public class PatternTypeSpecificStruct
    {
        public byte WeekRecurrencePattern;

        public uint MonthRecurrencePattern;

        public byte MonthNthRecurrencePatternDayOfWeek;

        public uint MonthNthRecurrencePatternN;
    }
}
