/*
 * Converts a binary recurrence pattern into iCalendar text. The output has a start and end block
 * from ICalHelper, an RRULE line built from the pattern type, period and day masks, an end clause,
 * and optionally an EXDATE line for deleted occurrences. Every date in the pattern is a minute
 * count from 1601-01-01, converted by ToDateTime. Each builder returns a fragment ending in ";",
 * so the end clause appended afterwards continues the same rule. The class holds no state, so one
 * instance can serve any number of items.
 */
namespace mireza.Migration.Exchange
{
    using System;
    using System.Text;
    
    using mireza.Common;
    using mireza.Migration.Core;

    /// <summary>
    /// Exchange web dav ical helper.
    /// </summary>
    public class ExchangeWebDavICalHelper
    {
        /// <summary>
        /// Builds the i cal recurrence.
        /// </summary>
        /// <param name="item">
        /// The item.
        /// </param>
        /// <param name="rpPattern">
        /// The rp pattern.
        /// </param>
        /// <param name="isTask">
        /// The is task.
        /// </param>
        /// <param name="generateExDates">
        /// The generate ex dates.
        /// </param>
        /// <returns>
        /// The built ical recurrence
        /// </returns>
        public string BuildICalRecurrence(InternalRepeatingItem item, RecurrencePatternStruct rpPattern, bool isTask, bool generateExDates = true)
        {
            StringBuilder recurrence = new StringBuilder();
            if (isTask)
            {
                // A task takes both its start and its end from the pattern's start date. The third
                // argument is true for tasks and all-day items and false for timed appointments.
                recurrence.Append(ICalHelper.BuildICalStartEnd(this.ToDateTime(rpPattern.StartDate), this.ToDateTime(rpPattern.StartDate), isTask, null));
            }
            else if (item.AllDay)
            {
                recurrence.Append(ICalHelper.BuildICalStartEnd(item.StartDate, item.EndDate, true, null));
            }
            else
            {
                recurrence.Append(ICalHelper.BuildICalStartEnd(item.StartDate, item.EndDate, false, null));
            }

            recurrence.Append("RRULE:");
            // Pattern types outside 0 to 4 append nothing after "RRULE:", leaving only the end
            // clause.
            switch (rpPattern.PatternType)
            {
                case 0:  // daily
                    recurrence.Append(this.BuildDayPattern(rpPattern));
                    break;
                case 1:  // weekly
                    recurrence.Append(this.BuildWeekPattern(rpPattern));
                    break;
                case 2:  // monthly
                case 4:  // monthend - normally this would be a 3 type (man should have programmed this)
                    // RecurFrequency 8205 turns a monthly type into a yearly rule keyed on the
                    // month of the start date.
                    if (rpPattern.RecurFrequency == 8205)
                    {
                        recurrence.Append(this.BuildYearlyPattern(rpPattern));
                    }
                    else
                    {
                        recurrence.Append(this.BuildMonthPattern(rpPattern));
                    }

                    break;
                case 3:          // monthnth
                    // The same value switches the nth-weekday form from monthly to yearly.
                    if (rpPattern.RecurFrequency == 8205)
                    {
                        recurrence.Append(this.BuildYearNthPattern(rpPattern));
                    }
                    else
                    {
                        recurrence.Append(this.BuildMonthNthPattern(rpPattern));
                    }

                    break;
            }

            // EndType 8225 adds UNTIL from EndDate, and 8226 adds COUNT from OccurrenceCount; any
            // other value ends the line with no limit. For example, every Monday for 10
            // occurrences gives "RRULE:FREQ=WEEKLY;INTERVAL=1;BYDAY=MO;COUNT=10".
            switch (rpPattern.EndType)
            {
                case 8225:               // date
                    recurrence.AppendLine(string.Format("UNTIL={0}", this.GetICalDate(rpPattern.EndDate)));
                    break;

                case 8226:               // count
                    recurrence.AppendLine(string.Format("COUNT={0}", rpPattern.OccurrenceCount));
                    break;

                default:
                    recurrence.AppendLine();
                    break;
            }

            // The count only decides whether the line is written; every entry of
            // DeletedInstanceDates is then listed, comma-separated.
            if (generateExDates && rpPattern.DeletedInstanceCount > 0)
            {
                recurrence.Append("EXDATE;VALUE=DATE-TIME:");
                string delim = string.Empty;
                foreach (uint i in rpPattern.DeletedInstanceDates)
                {
                    // include deleted
                    recurrence.Append(delim);
                    DateTime dt = this.ToDateTime(i);
                    // A deleted entry carries a day, so the time is taken from the item's start
                    // hour and minute, with seconds set to zero, to match the occurrence being
                    // excluded.
                    dt = new DateTime(dt.Year, dt.Month, dt.Day, item.StartDate.Hour, item.StartDate.Minute, 0);
                    recurrence.Append(ICalHelper.GetZTime(dt));
                    delim = ",";
                }

                recurrence.AppendLine();
            }

            return recurrence.ToString();
        }

        /// <summary>
        /// Build a day pattern
        /// </summary>
        /// <param name="i">The ical value</param>
        /// <returns>A string representation of ical day recurring pattern</returns>
        private string BuildDayPattern(RecurrencePatternStruct i)
        {
            // Daily periods are in minutes and are integer-divided by 1440. For example, 2880
            // gives INTERVAL=2, and any period under 1440 gives INTERVAL=0.
            return string.Format("FREQ=DAILY;INTERVAL={0};", i.Period / (24 * 60));                  // daily
        }

        /// <summary>
        /// Build a month pattern
        /// </summary>
        /// <param name="i">The ical value</param>
        /// <returns>A string representation of ical montly recurring pattern</returns>
        private string BuildMonthNthPattern(RecurrencePatternStruct i)
        {
            StringBuilder b = new StringBuilder();
            // The period is used unchanged as the month interval.
            b.Append(string.Format("FREQ=MONTHLY;INTERVAL={0};", i.Period));                 // monthnth
            BuildWeekRecurrencePattern(i.PatternTypeSpecific.MonthNthRecurrencePatternDayOfWeek, b);                         // specify days
            // BYDAY comes before BYSETPOS. With Period 1, day mask 0x4 and N 2, the result is
            // "FREQ=MONTHLY;INTERVAL=1;BYDAY=TU;BYSETPOS=2;".
            b.Append(string.Format(";BYSETPOS={0};", BuildMonthNthPatternN(i.PatternTypeSpecific.MonthNthRecurrencePatternN)));
            return b.ToString();
        }

        /// <summary>
        /// Build a year pattern
        /// </summary>
        /// <param name="i">The ical value</param>
        /// <returns>A string representation of ical yearly recurring pattern</returns>
        private string BuildYearNthPattern(RecurrencePatternStruct i)
        {
            StringBuilder b = new StringBuilder();
            // No INTERVAL is written, so the rule repeats every year in the month of the start
            // date.
            b.Append(string.Format("FREQ=YEARLY;BYMONTH={0};", this.ToDateTime(i.StartDate).Month));          // yearnth
            BuildWeekRecurrencePattern(i.PatternTypeSpecific.MonthNthRecurrencePatternDayOfWeek, b);                                  // specify days
            b.Append(string.Format(";BYSETPOS={0};", this.BuildMonthNthPatternN(i.PatternTypeSpecific.MonthNthRecurrencePatternN)));
            return b.ToString();
        }

        /// <summary>
        /// Build a pattern based on given byte
        /// </summary>
        /// <param name="i">The given byte</param>
        /// <returns>The converted string</returns>
        private string BuildMonthNthPatternN(uint i)
        {
            // N of 5 denotes the last occurrence and is written as -1; other values pass through,
            // for example 2 gives "2".
            if (i == 5)
            {
                return "-1";          // last
            }

            return i.ToString();
        }

        /// <summary>
        /// Build a pattern month
        /// </summary>
        /// <param name="i">The given int</param>
        /// <returns>The converted string</returns>
        private string BuildMonthPattern(RecurrencePatternStruct i)
        {
            // The day of month is taken directly from MonthRecurrencePattern.
            return string.Format("FREQ=MONTHLY;INTERVAL={0};BYMONTHDAY={1};", i.Period, i.PatternTypeSpecific.MonthRecurrencePattern);        // monthday
        }

        /// <summary>
        /// Build a pattern year
        /// </summary>
        /// <param name="i">The given int</param>
        /// <returns>The converted string</returns>
        private string BuildYearlyPattern(RecurrencePatternStruct i)
        {
            // Unlike the monthly form, this uses no INTERVAL and adds the start date's month.
            return string.Format("FREQ=YEARLY;BYMONTH={0};BYMONTHDAY={1};", this.ToDateTime(i.StartDate).Month, i.PatternTypeSpecific.MonthRecurrencePattern);   // yearday
        }

        /// <summary>
        /// Build a pattern week
        /// </summary>
        /// <param name="i">The given int</param>
        /// <returns>The converted string</returns>
        private string BuildWeekPattern(RecurrencePatternStruct i)
        {
            StringBuilder b = new StringBuilder();
            b.Append(string.Format("FREQ=WEEKLY;INTERVAL={0};", i.Period));                // weekly
            BuildWeekRecurrencePattern(i.PatternTypeSpecific.WeekRecurrencePattern, b);                        // recur on days
            // Closes the BYDAY list so the end clause appended later continues the rule.
            b.Append(";");
            return b.ToString();
        }

        /// <summary>
        /// Build a pattern based on given byte
        /// </summary>
        /// <param name="i">The given byte</param>
        /// <param name="t">The target string builder</param>
        /// <remarks>
        /// Bit mask for days (copied from exchange api):
        /// 1: Sun, 2: Mon, 4:Tue,8:Wen, 16: Th, 32: Fri, 64: Sat
        /// </remarks>
        private static void BuildWeekRecurrencePattern(byte i, StringBuilder t)
        {
            // Bits are tested from Sunday upward, so days are written in week order. The first day
            // follows "BYDAY=" and later ones follow ","; for example, 0x12 gives "BYDAY=MO,TH". A
            // mask of 0 writes nothing, and bit 0x80 is ignored.
            string delimiter = "BYDAY=";
            if ((i & 0x1) != 0)
            {
                // sun
                t.Append(delimiter);
                t.Append("SU");
                delimiter = ",";
            }

            if ((i & 0x2) != 0)
            {
                // mon
                t.Append(delimiter);
                t.Append("MO");
                delimiter = ",";
            }

            if ((i & 0x4) != 0)
            {
                // tue
                t.Append(delimiter);
                t.Append("TU");
                delimiter = ",";
            }

            if ((i & 0x8) != 0)
            {
                // wed
                t.Append(delimiter);
                t.Append("WE");
                delimiter = ",";
            }

            if ((i & 0x10) != 0)
            {
                // thu
                t.Append(delimiter);
                t.Append("TH");
                delimiter = ",";
            }

            if ((i & 0x20) != 0)
            {
                // fri
                t.Append(delimiter);
                t.Append("FR");
                delimiter = ",";
            }

            if ((i & 0x40) != 0)
            {
                // sat
                t.Append(delimiter);
                t.Append("SA");
                delimiter = ",";
            }
        }

        /// <summary>
        /// To datetime conversion
        /// </summary>
        /// <param name="i">The value to convert</param>
        /// <returns>A .NET datetime</returns>
        private DateTime ToDateTime(uint i)
        {
            // Pattern values count minutes from midnight of 1601-01-01; for example, 1440 gives
            // exactly one day after that base. The result has DateTimeKind Unspecified.
            DateTime baseDt = new DateTime(1601, 1, 1);
            return baseDt.AddMinutes(i);
        }

        /// <summary>
        /// Generate a ical time for a given uint
        /// </summary>
        /// <param name="i">The value to be converted</param>
        /// <returns>The converted value</returns>
        private string GetICalDate(uint i)
        {
            // The date is converted by ToDateTime and then formatted by ICalHelper.GetZTime, the
            // same formatter used for the EXDATE entries.
            return mireza.Common.ICalHelper.GetZTime(this.ToDateTime(i));
        }
    }
}
