/*
 * Converts recurrence data between Exchange objects from the Independentsoft library and iCalendar
 * text, in both directions. Outbound, BuildICalFromRecurrece picks a builder by pattern type to
 * write the FREQ and BY part of a rule. BuildRecurrenceRange writes the COUNT or UNTIL part, and
 * GetModifiedRange and GetDeletedRange write RDATE and EXDATE lines for changed and removed
 * occurrences. Inbound, BuildRecurranceFromICal and BuildRegenrationFromICal take the last RRULE
 * line and split it into keys through ICalHelper. They hand the values to per-frequency helpers
 * that return lists of patterns, and pair every pattern with one shared range. All members are
 * static, and the only shared state is the logger.
 */
using mireza.Common;
using mireza.Migration.Core;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace mireza.Migration.ExchangeWS
{
    public class ExchangeICalHelper
    {
        /// <summary>
        /// Same text as the BYDAY value that GetYearlyPatterns and GetRelativeMonthlyPatterns
        /// compare against to recognise every weekday, and that the relative builders write for
        /// Weekday; those places use their own literal copies, so editing this constant does not
        /// change them.
        /// </summary>
        public const String WEEKDAY_PATTERN = "MO,TU,WE,TH,FR";
        /// <summary>
        /// Weekend counterpart of WEEKDAY_PATTERN, likewise repeated as a literal wherever it is
        /// compared or written, and tied to the WeekendDay value.
        /// </summary>
        public const String WEEKEND_PATTERN = "SA,SU";

        /// <summary>
        /// Shared by both inbound builders to write one Debug line per produced pattern and its
        /// range; the logger name is a fixed string rather than taken from the class.
        /// </summary>
        private static Logger logger = LogManager.GetLogger("iCalHelper");

        ///<summary>
        ///Get the ICal representation of a Day of Week from Exchange.
        ///</summary>
        ///
        public static String GetICalDay(Independentsoft.Exchange.DayOfWeek day)
        {
            // Maps each single weekday to its two-letter iCalendar code. Group values fall back to
            // one representative day: WeekendDay becomes 'SA', Weekday becomes 'MO', and any other
            // value, such as Day, also gives 'MO'.
            switch (day)
            {
                case Independentsoft.Exchange.DayOfWeek.Friday:
                    return "FR";
                case Independentsoft.Exchange.DayOfWeek.Monday:
                    return "MO";
                case Independentsoft.Exchange.DayOfWeek.Saturday:
                    return "SA";
                case Independentsoft.Exchange.DayOfWeek.Sunday:
                    return "SU";
                case Independentsoft.Exchange.DayOfWeek.Thursday:
                    return "TH";
                case Independentsoft.Exchange.DayOfWeek.Tuesday:
                    return "TU";
                case Independentsoft.Exchange.DayOfWeek.Wednesday:
                    return "WE";

                case Independentsoft.Exchange.DayOfWeek.WeekendDay:
                    return "SA";

                case Independentsoft.Exchange.DayOfWeek.Weekday:
                    return "MO";

                default:
                    return "MO";
            }
        }

        ///<summary>
        ///Get the ICal representation of a Month from Exchange.
        ///</summary>
        public static String GetICalMonth(Independentsoft.Exchange.Month month)
        {
            // Returns the month number 1 to 12 as text, the form BYMONTH expects; a value outside
            // the twelve cases gives '1'.
            switch (month)
            {
                case Independentsoft.Exchange.Month.April:
                    return "4";
                case Independentsoft.Exchange.Month.August:
                    return "8";
                case Independentsoft.Exchange.Month.December:
                    return "12";
                case Independentsoft.Exchange.Month.February:
                    return "2";
                case Independentsoft.Exchange.Month.January:
                    return "1";
                case Independentsoft.Exchange.Month.July:
                    return "7";
                case Independentsoft.Exchange.Month.June:
                    return "6";
                case Independentsoft.Exchange.Month.March:
                    return "3";
                case Independentsoft.Exchange.Month.May:
                    return "5";
                case Independentsoft.Exchange.Month.November:
                    return "11";
                case Independentsoft.Exchange.Month.October:
                    return "10";
                case Independentsoft.Exchange.Month.September:
                    return "9";
                default:
                    return "1";
            }
        }

        ///<summary>
        ///Get the ICal representation of a Day of Week Index from Exchange.
        ///</summary>
        public static String GetDayIndex(Independentsoft.Exchange.DayOfWeekIndex index)
        {
            // Produces the numeric prefix used in BYDAY and BYSETPOS. Last is written as '5'
            // rather than the negative form '-1', and any unlisted value gives '1'.
            switch (index)
            {
                case Independentsoft.Exchange.DayOfWeekIndex.First:
                    return "1";
                case Independentsoft.Exchange.DayOfWeekIndex.Fourth:
                    return "4";
                case Independentsoft.Exchange.DayOfWeekIndex.Last:
                    return "5";
                case Independentsoft.Exchange.DayOfWeekIndex.Second:
                    return "2";
                case Independentsoft.Exchange.DayOfWeekIndex.Third:
                    return "3";
                default:
                    return "1";
            }
        }

        ///<summary>
        ///Build a compatible ICal string from a specific RecurrencePattern.
        ///</summary>
        ///
        public static string BuildICalFromRecurrece(RecurrencePattern pattern)
        {
            // Type checks run in order and the first match wins; a pattern of any other type gives
            // null. The returned text is only the rule body, for example 'FREQ=DAILY;INTERVAL=2',
            // with no 'RRULE:' prefix and no COUNT or UNTIL, which BuildRecurrenceRange produces
            // separately.
            if ((pattern is DailyRecurrencePattern) || (pattern is DailyRegeneratingPattern))
            {
                return BuildDaily(pattern);
            }
            else if ((pattern is WeeklyRecurrencePattern) || (pattern is WeeklyRegeneratingPattern))
            {
                return BuildWeekly(pattern);
            }
            else if (pattern is AbsoluteMonthlyRecurrencePattern)
            {
                return BuildAbsoluteMonthly(pattern);
            }
            else if (pattern is RelativeMonthlyRecurrencePattern)
            {
                return BuildRelativeMonthly(pattern);
            }
            else if (pattern is AbsoluteYearlyRecurrencePattern)
            {
                return BuildAbsoluteYearly(pattern);
            }
            else if (pattern is RelativeYearlyRecurrencePattern)
            {
                return BuildRelativeYearly(pattern);
            }
            return null;
        }

        private static string BuildRelativeYearly(RecurrencePattern d)
        {
            StringBuilder builder = new StringBuilder();

            // No INTERVAL is written for yearly rules. Worked example: Month March, DayIndex First
            // and Days holding only Sunday give 'FREQ=YEARLY;BYMONTH=3;BYDAY=1SU;'. With an empty
            // Days list the result ends after the BYMONTH part.
            RelativeYearlyRecurrencePattern yearly = (RelativeYearlyRecurrencePattern)d;

            builder.Append(String.Format("FREQ=YEARLY;BYMONTH={0};", GetICalMonth(yearly.Month)));
            if (yearly.Days.Count > 0)
            {
                String prefix="BYDAY=";
                String separator = ",";
                foreach (Independentsoft.Exchange.DayOfWeek day in yearly.Days)
                {
                    if (day == Independentsoft.Exchange.DayOfWeek.Day)
                    {
                        builder.Append("BYMONTHDAY=");
                        builder.Append(GetDayIndex(yearly.DayIndex));
                        break;
                    }
                    // Weekday and WeekendDay stop the loop and express the group as a day list
                    // plus BYSETPOS; for DayIndex Second, Weekday yields
                    // 'BYDAY=MO,TU,WE,TH,FR;BYSETPOS=2'.
                    if (day == Independentsoft.Exchange.DayOfWeek.Weekday)
                    {
                        builder.Append(prefix);
                        builder.Append(String.Format("{0};BYSETPOS={1}", "MO,TU,WE,TH,FR", GetDayIndex(yearly.DayIndex)));
                        break;
                    }
                    else if (day == Independentsoft.Exchange.DayOfWeek.WeekendDay)
                    {
                        builder.Append(prefix);
                        builder.Append(String.Format("{0};BYSETPOS={1}", "SA,SU", GetDayIndex(yearly.DayIndex)));
                        break;
                    }

                    // at this position only single days are expected

                    builder.Append(prefix);
                    // Each single day is written as position then code, so DayIndex Last with
                    // Monday gives '5MO'. The prefix starts as 'BYDAY=' and becomes ',' after the
                    // first day, which joins several days into one list such as 'BYDAY=2MO,2FR'.
                    builder.Append(GetDayIndex(yearly.DayIndex));
                    builder.Append(GetICalDay(day));
                    prefix=",";
                }
                // Closes the BYDAY or BYMONTHDAY part with ';', also when the loop ended through a
                // break.
                builder.Append(';');
            }

            return builder.ToString();
        }

        private static string BuildAbsoluteYearly(RecurrencePattern d)
        {
            StringBuilder builder = new StringBuilder();

            // Writes month and day of month only, with no INTERVAL and no trailing ';'; Month
            // December and DayOfMonth 25 give 'FREQ=YEARLY;BYMONTH=12;BYMONTHDAY=25'.
            AbsoluteYearlyRecurrencePattern yearly = (AbsoluteYearlyRecurrencePattern)d;

            builder.Append(String.Format("FREQ=YEARLY;BYMONTH={0};BYMONTHDAY={1}",
                GetICalMonth(yearly.Month),
                    yearly.DayOfMonth));
            return builder.ToString();
        }

        private static string BuildRelativeMonthly(RecurrencePattern d)
        {
            StringBuilder builder = new StringBuilder();

            RelativeMonthlyRecurrencePattern monthly = (RelativeMonthlyRecurrencePattern)d;

            // Interval is always written for monthly rules, so Interval 1 still produces
            // 'INTERVAL=1;'.
            builder.Append(String.Format("FREQ=MONTHLY;INTERVAL={0};", monthly.Interval));

            String prefix="BYDAY=";
            String separator = ",";

            // Same day handling as BuildRelativeYearly: DayIndex Second with Days holding only
            // Tuesday and Interval 1 gives 'FREQ=MONTHLY;INTERVAL=1;BYDAY=2TU;'. Weekday or
            // WeekendDay become a day list with BYSETPOS and end the loop.
            if (monthly.Days.Count > 0)
            {
                foreach (Independentsoft.Exchange.DayOfWeek day in monthly.Days)
                {
                    if (day == Independentsoft.Exchange.DayOfWeek.Day)
                    {
                        builder.Append("BYMONTHDAY=");
                        builder.Append(GetDayIndex(monthly.DayIndex));
                        break;
                    }
                    else if (day == Independentsoft.Exchange.DayOfWeek.Weekday)
                    {
                        builder.Append(prefix);
                        builder.Append(String.Format("{0};BYSETPOS={1}", "MO,TU,WE,TH,FR", GetDayIndex(monthly.DayIndex)));
                        break;
                    }
                    else if (day == Independentsoft.Exchange.DayOfWeek.WeekendDay)
                    {
                        builder.Append(prefix);
                        builder.Append(String.Format("{0};BYSETPOS={1}", "SA,SU", GetDayIndex(monthly.DayIndex)));
                        break;
                    }

                    // at this position only single days are expected

                    builder.Append(prefix);
                    builder.Append(GetDayIndex(monthly.DayIndex));
                    builder.Append(GetICalDay(day));
                    prefix=",";
                }
                builder.Append(';');
            }

            return builder.ToString();
        }

        private static string BuildAbsoluteMonthly(RecurrencePattern d)
        {
            StringBuilder builder = new StringBuilder();

            // Interval 2 and DayOfMonth 15 give 'FREQ=MONTHLY;INTERVAL=2;BYMONTHDAY=15', without a
            // trailing ';'.
            AbsoluteMonthlyRecurrencePattern monthly = (AbsoluteMonthlyRecurrencePattern)d;

            builder.Append(String.Format("FREQ=MONTHLY;INTERVAL={0};BYMONTHDAY={1}",
                monthly.Interval, monthly.DayOfMonth));
            return builder.ToString();
        }

        private static string BuildWeekly(RecurrencePattern d)
        {
            StringBuilder builder = new StringBuilder();

            WeeklyRecurrencePattern weekly = (WeeklyRecurrencePattern)d;

            // Days are written as plain codes without positions, in the order of the Days
            // collection; Interval 2 with Monday and Thursday gives
            // 'FREQ=WEEKLY;INTERVAL=2;BYDAY=MO,TH;'. With no days, only the FREQ and INTERVAL part
            // remains.
            builder.Append(String.Format("FREQ=WEEKLY;INTERVAL={0};", weekly.Interval));

            String prefix="BYDAY=";

            if (weekly.Days.Count > 0)
            {
                foreach (Independentsoft.Exchange.DayOfWeek day in weekly.Days)
                {
                    builder.Append(prefix);
                    builder.Append(GetICalDay(day));
                    prefix=",";
                }
                builder.Append(';');
            }

            return builder.ToString();
        }

        private static string BuildDaily(RecurrencePattern d)
        {
            StringBuilder builder = new StringBuilder();

            // Produces only frequency and interval, for example 'FREQ=DAILY;INTERVAL=3', with no
            // trailing ';'.
            DailyRecurrencePattern daily = (DailyRecurrencePattern)d;

            builder.Append(String.Format("FREQ=DAILY;INTERVAL={0}", daily.Interval));
            return builder.ToString();
        }


        ///<summary>
        ///Get RDATE objects from a iCal DateArray.
        ///</summary>
        ///
        public static System.Collections.Generic.List<DateTime> BuildRepeatsFromRdate(String str)
        {
            // The first RDATE line found is used, whichever of the two prefixes it has, and later
            // RDATE lines are ignored. GetModifiedRange writes its first line with the same
            // 'RDATE;VALUE=DATE-TIME:' prefix, so its output can be read here.
            String[] lines = str.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            String dates = null;
            foreach (String line in lines)
            {
                if (line.StartsWith("RDATE;VALUE=DATE-TIME:"))
                {
                    // Substring(6) drops only 'RDATE;', so the text passed on still begins with
                    // 'VALUE=DATE-TIME:'; in the other branch Substring(5) leaves the leading ':'.
                    dates = line.Substring(6);
                    break;
                }
                else if (line.StartsWith("RDATE:"))
                {
                    dates = line.Substring(5);
                    break;
                }
            }
            // Text without any RDATE line returns null rather than an empty list.
            if (string.IsNullOrEmpty(dates))
            { return null; }
            // GetDateTimes takes the time zone by reference; it starts as null here, and whatever
            // it holds afterwards is discarded.
            TimeZoneDetail timeZone = null;
            return ICalHelper.GetDateTimes(dates, ref timeZone);
        }

        ///<summary>
        ///Build a Recurrence object from a iCal RecurRange.
        ///</summary>
        ///
        public static System.Collections.Generic.List<Recurrence> BuildRecurranceFromICal(DateTime startTime, String str)
        {
            // Splitting on both '\r' and '\n' with empty entries removed accepts CRLF as well as
            // bare LF line ends. The lines then go through ICalHelper.RemoveRange with the
            // 'EXDATE:' key before the RRULE search.
            String[] lines = ICalHelper.RemoveRange(str.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries),
                    "EXDATE:");
            // relevant entries specific to appointmnet reccurrences
            String rule = null;
            // Searching the reversed lines makes the last RRULE line win when several are present.
            foreach (String line in lines.Reverse())
            {
                if (line.StartsWith("RRULE:"))
                {
                    rule = line.Substring(6);
                    break;
                }
            }
            // Without an RRULE line, or later without a FREQ key, the method returns null. An
            // unrecognised FREQ value falls through the switch, so the result is an empty list
            // instead.
            if (string.IsNullOrEmpty(rule))
            { return null; }
            SafeDictionary<String, String> parts = ICalHelper.GetRecurranceParts(rule, ';');
            if (!parts.ContainsKey("FREQ"))
            { return null; }
            // The null checks further down rely on an absent key in the SafeDictionary coming back
            // as null rather than throwing. BYSETPOS is read into dayPosition and handed to the
            // monthly and yearly builders as the position.
            String frequency = parts["FREQ"], byDay = parts["BYDAY"], byMonthDay = parts["BYMONTHDAY"],
                byMonth = parts["BYMONTH"], interval = parts["INTERVAL"], count = parts["COUNT"], until = parts["UNTIL"],
                dayPosition = parts["BYSETPOS"];
            System.Collections.Generic.List<RecurrencePattern> patterns = new System.Collections.Generic.List<RecurrencePattern>();
            switch (frequency)
            {
                // A daily rule limited by BYDAY becomes one weekly pattern with interval 1.
                // FREQ=DAILY;INTERVAL=3;BYDAY=MO,WE turns into a weekly pattern on Monday and
                // Wednesday every week, and the INTERVAL value is not used. The DateTime.MinValue
                // argument is never read, because BYDAY is present.
                case "DAILY":
                    if (byDay != null)
                    {
                        patterns = BuildWeeklyPatterns(DateTime.MinValue, byDay, "1");
                        break;
                    }
                    // Without BYDAY a plain daily pattern is built; an absent INTERVAL means every
                    // day.
                    patterns = GetDailyPatterns(interval);
                    break;
                case "WEEKLY":
                    // startTime is passed so that a weekly rule without BYDAY repeats on the
                    // weekday of the start.
                    patterns = BuildWeeklyPatterns(startTime, byDay, interval);
                    break;
                case "MONTHLY":
                    patterns = GetMonthlyPatterns(startTime, byDay, byMonthDay, dayPosition, interval);
                    break;
                case "YEARLY":
                    patterns = GetYearlyPatterns(startTime, byMonth, byMonthDay, dayPosition, byDay);
                    break;
            }
            // One range is built from COUNT or UNTIL, and the same instance is assigned to every
            // produced pattern.
            RecurrenceRange range = GetRecurrenceRange(startTime, count, until);
            Recurrence recurrence;
            System.Collections.Generic.List<Recurrence> recurrences = new System.Collections.Generic.List<Recurrence>();
            // Each pattern becomes its own Recurrence, so FREQ=MONTHLY;BYMONTHDAY=1,15 yields two
            // Recurrence objects sharing one range.
            foreach (RecurrencePattern pattern in patterns)
            {
                Logger log = logger;
                log.Debug(string.Format("Recurrance - {0}, Range: {1}", pattern.ToString(), range.ToString()));
                recurrence = new Recurrence();
                recurrence.Pattern = pattern;
                recurrence.Range = range;
                recurrences.Add(recurrence);
            }
            return recurrences;
        }

        ///<summary>
        ///Build a Regenration object from a iCal object.
        ///</summary>
        ///
        public static System.Collections.Generic.List<TaskRecurrence> BuildRegenrationFromICal(DateTime startTime, String str)
        {
            // Follows the same steps as BuildRecurranceFromICal but produces task regeneration
            // patterns, which carry only an interval; BYDAY, BYMONTHDAY, BYMONTH and BYSETPOS are
            // not read. As there, a missing RRULE or FREQ returns null and an unknown FREQ gives
            // an empty list.
            String[] lines = ICalHelper.RemoveRange(str.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries),
                    "EXDATE:");
            String rule = null;
            TaskRecurrence recurrence = null;
            RecurrenceRange range = null;

            System.Collections.Generic.List<TaskRecurrence> recurrences = null;

            foreach (String line in lines.Reverse())
            {
                if (line.StartsWith("RRULE:"))
                {
                    rule = line.Substring(6);
                    break;
                }
            }
            if (string.IsNullOrEmpty(rule))
            { return null; }

            SafeDictionary<String, String> parts = ICalHelper.GetRecurranceParts(rule, ';');
            if (!parts.ContainsKey("FREQ"))
            { return null; }

            String frequency = parts["FREQ"], interval = parts["INTERVAL"], count = parts["COUNT"], until = parts["UNTIL"];
            System.Collections.Generic.List<TaskRecurrencePattern> patterns = new System.Collections.Generic.List<TaskRecurrencePattern>();
            switch (frequency)
            {
                case "DAILY":
                    patterns = GetDailyRegeneration(interval);
                    break;
                case "WEEKLY":
                    patterns = GetWeeklyRegeneration(interval);
                    break;
                case "MONTHLY":
                    patterns = GetMonthlyRegeneration(interval);
                    break;
                case "YEARLY":
                    patterns = GetYearlyRegeneration(interval);
                    break;
            }

            // The range is built exactly as for appointments and shared by every returned
            // TaskRecurrence.
            range = GetRecurrenceRange(startTime, count, until);

            recurrences = new System.Collections.Generic.List<TaskRecurrence>();
            foreach (TaskRecurrencePattern pattern in patterns)
            {
                Logger log = logger;
                log.Debug(string.Format("Recurrance - {0}, Range: {1}", pattern.ToString(), range.ToString()));
                recurrence = new TaskRecurrence();
                recurrence.Pattern = pattern;
                recurrence.Range = range;
                recurrences.Add(recurrence);
            }
            return recurrences;
        }

        private static System.Collections.Generic.List<RecurrencePattern> GetMonthlyPatterns(DateTime startTime, String byDay, String byMonthDay, String dayPosition, String interval)
        {
            // BYDAY takes precedence over BYMONTHDAY, so a rule carrying both is read as relative
            // and its BYMONTHDAY is ignored. With neither key, the day of month of startTime is
            // used, for example day 17 for a start on the 17th.
            if (byDay != null)
            {
                return GetRelativeMonthlyPatterns(byDay, dayPosition, interval);
            }
            if (byMonthDay != null)
            {
                return GetAbsoluteMonthlyPatterns(byMonthDay, interval);
            }
            return GetAbsoluteMonthlyPatterns(startTime, interval);
        }

        private static System.Collections.Generic.List<RecurrencePattern> BuildWeeklyPatterns(DateTime startTime, String byDay, String interval)
        {
            // Without BYDAY the weekly pattern repeats on the weekday of startTime.
            if (byDay != null)
            {
                return CreateWeeklyPattern(byDay, interval);
            }
            return CreateWeeklyPattern(startTime, interval);
        }

        private static System.Collections.Generic.List<TaskRecurrencePattern> GetWeeklyRegeneration(String interval)
        {
            WeeklyRegeneratingPattern pattern = new WeeklyRegeneratingPattern();
            // An absent INTERVAL means 1; a value that is not an integer makes int.Parse throw,
            // and nothing on the way up to the public builder catches it.
            if (interval != null)
            {
                pattern.Interval = int.Parse(interval);
            }
            else
            {
                pattern.Interval = 1;
            }
            return new System.Collections.Generic.List<TaskRecurrencePattern>() { pattern };
        }

        private static System.Collections.Generic.List<TaskRecurrencePattern> GetMonthlyRegeneration(String interval)
        {
            MonthlyRegeneratingPattern pattern = new MonthlyRegeneratingPattern();
            // Same interval rule as the weekly regeneration: absent gives 1, otherwise int.Parse
            // decides.
            if (interval != null)
            {
                pattern.Interval = int.Parse(interval);
            }
            else
            {
                pattern.Interval = 1;
            }
            return new System.Collections.Generic.List<TaskRecurrencePattern>() { pattern };
        }

        private static System.Collections.Generic.List<TaskRecurrencePattern> GetYearlyRegeneration(String interval)
        {
            YearlyRegeneratingPattern pattern = new YearlyRegeneratingPattern();
            // Same interval rule again, here for yearly regeneration.
            if (interval != null)
            {
                pattern.Interval = int.Parse(interval);
            }
            else
            {
                pattern.Interval = 1;
            }
            return new System.Collections.Generic.List<TaskRecurrencePattern>() { pattern };
        }

        private static RecurrenceRange GetRecurrenceRange(DateTime startTime, String count, String until)
        {
            RecurrenceRange range;
            // COUNT is checked first, so a rule with both COUNT and UNTIL gets a numbered range
            // and UNTIL is ignored; with neither, the range has no end. COUNT=10 gives a
            // NumberedRecurrenceRange of ten occurrences from startTime.
            if (count != null)
            {
                range = new NumberedRecurrenceRange(startTime, Int32.Parse(count));
            }
            else if (until != null)
            {
                // UNTIL is tried first as an eight-digit date. When that parse throws, it is tried
                // as a date-time with a literal 'T' and a trailing 'Z'. If the second form also
                // fails, its exception propagates to the caller.
                try
                {
                    range = new EndDateRecurrenceRange(startTime, DateTime.ParseExact(until, "yyyyMMdd",
                        CultureInfo.InvariantCulture, DateTimeStyles.None));
                }
                catch (Exception)
                {
                    range = new EndDateRecurrenceRange(startTime, DateTime.ParseExact(until, "yyyyMMddTHHmmssZ",
                        CultureInfo.InvariantCulture, DateTimeStyles.None));
                }
            }
            else
            {
                range = new NoEndRecurrenceRange(startTime);
            }
            return range;
        }

        private static System.Collections.Generic.List<RecurrencePattern> GetYearlyPatterns(DateTime startTime, String byMonth, String byMonthDay, String dayPosition, String byDay)
        {
            // Chooses between three shapes. With none of BYMONTH, BYMONTHDAY and BYDAY, or with
            // BYDAY but no BYMONTH, the yearly date is the start date's month and day. With
            // BYMONTH but no BYDAY, absolute patterns are built per BYMONTH entry. Otherwise
            // relative patterns are built per BYMONTH entry.
            if (String.IsNullOrEmpty(byMonth) && String.IsNullOrEmpty(byMonthDay) && String.IsNullOrEmpty(byDay))
            {
                return GetAbsoluteYearlyPattern(startTime);
            }
            if (string.IsNullOrEmpty(byDay))
            {
                return GetAbsoluteYearlyPatterns(startTime, byMonth, byMonthDay);
            }
            if (String.IsNullOrEmpty(byMonth))
            {
                return GetAbsoluteYearlyPattern(startTime);
            }

            System.Collections.Generic.List<RecurrencePattern> patterns = new System.Collections.Generic.List<RecurrencePattern>();

            // Each comma-separated BYMONTH entry gets its own pattern or patterns. An empty entry
            // keeps January, and a non-numeric one takes startTime's month. '9' becomes enum value
            // 8, because the casts treat the Month enum as zero-based with January first.
            foreach (String monthPart in byMonth.Split(new char[] { ',' }))
            {
                RelativeYearlyRecurrencePattern yearly;
                Independentsoft.Exchange.Month month = Independentsoft.Exchange.Month.January;
                int monthNumber = 1;
                if (!string.IsNullOrEmpty(monthPart))
                {
                    if (int.TryParse(monthPart, out monthNumber))
                    {
                        month = (Independentsoft.Exchange.Month)(monthNumber - 1);
                    }
                    else
                    {
                        month = (Independentsoft.Exchange.Month)(startTime.Month - 1);
                    }
                }

                // With BYSETPOS, one pattern per month is produced and BYDAY is read as a whole.
                // Only the exact weekday or weekend lists become the group values; anything else
                // goes to ParseDay as one code. BYMONTH=6;BYDAY=MO,TU,WE,TH,FR;BYSETPOS=-1 gives a
                // single Last Weekday of June.
                if (!string.IsNullOrEmpty(dayPosition))
                {
                    yearly = new RelativeYearlyRecurrencePattern();
                    yearly.DayIndex = ParseDayIndex(dayPosition);
                    yearly.Month = month;
                    if (byDay.Equals("MO,TU,WE,TH,FR"))
                    {
                        yearly.Days.Add(Independentsoft.Exchange.DayOfWeek.Weekday);
                    }
                    else if (byDay.Equals("SA,SU"))
                    {
                        yearly.Days.Add(Independentsoft.Exchange.DayOfWeek.WeekendDay);
                    }
                    else
                    {
                        Independentsoft.Exchange.DayOfWeek day = ParseDay(byDay);
                        if (!yearly.Days.Contains(day))
                        {
                            yearly.Days.Add(day);
                        }
                    }
                    patterns.Add(yearly);
                }
                else
                {
                    // Without BYSETPOS, each BYDAY entry carries its own position.
                    // BYMONTH=3,10;BYDAY=-1SU yields two patterns, Last Sunday of March and Last
                    // Sunday of October. An entry without a number keeps First.
                    foreach (String dayPart in byDay.Split(new char[] { ',' }))
                    {
                        System.Text.StringBuilder position, dayName;
                        SplitPosition(dayPart, out position, out dayName);

                        Independentsoft.Exchange.DayOfWeekIndex index = Independentsoft.Exchange.DayOfWeekIndex.First;
                        if (position.Length > 0)
                        {
                            index = ParseDayIndex(position.ToString());
                        }

                        yearly = new RelativeYearlyRecurrencePattern();
                        yearly.DayIndex = index;
                        yearly.Month = month;
                        if (dayName.Length > 0)
                        {
                            Independentsoft.Exchange.DayOfWeek day = ParseDay(dayName.ToString());
                            if (!yearly.Days.Contains(day))
                            {
                                yearly.Days.Add(day);
                            }
                        }
                        else
                        {
                            // An entry with only a number, such as '2', takes the weekday of
                            // startTime; the cast carries the numeric value of System.DayOfWeek
                            // over to the Exchange enum.
                            Independentsoft.Exchange.DayOfWeek startDay = (Independentsoft.Exchange.DayOfWeek)startTime.DayOfWeek;
                            if (!yearly.Days.Contains(startDay))
                            {
                                yearly.Days.Add(startDay);
                            }
                        }
                        patterns.Add(yearly);
                    }
                }
            }
            return patterns;
        }

        /// <summary>
        /// Sorts each character into digits and minus or everything else, regardless of order, so
        /// '-1SU' gives position '-1' and day 'SU', and '2MO' gives '2' and 'MO'. Any other sign or
        /// letter lands in the day name.
        /// </summary>
        private static void SplitPosition(String d, out StringBuilder position, out StringBuilder dayName)
        {
            // split positions
            position = new StringBuilder();
            dayName = new StringBuilder();
            String value = d;
            for (int i = 0; i < value.Length; i++)
            {
                char character = value[i];
                if (Char.IsDigit(character) || character.Equals('-'))
                {
                    position.Append(character);
                }
                else
                {
                    dayName.Append(character);
                }
            }
        }

        private static System.Collections.Generic.List<RecurrencePattern> GetAbsoluteYearlyPattern(DateTime startTime)
        {
            AbsoluteYearlyRecurrencePattern yearly = new AbsoluteYearlyRecurrencePattern();
            // Takes day and month from startTime, so a start on day 5 of month 7 gives DayOfMonth
            // 5 and Month value 6.
            yearly.DayOfMonth = startTime.Day;
            yearly.Month = (Independentsoft.Exchange.Month)(startTime.Month - 1);

            return new System.Collections.Generic.List<RecurrencePattern>() { yearly };
        }

        private static System.Collections.Generic.List<RecurrencePattern> GetAbsoluteYearlyPatterns(DateTime startTime, String byMonth, String byMonthDay)
        {
            AbsoluteYearlyRecurrencePattern yearly;

            System.Collections.Generic.List<RecurrencePattern> patterns = new System.Collections.Generic.List<RecurrencePattern>();

            // One pattern per BYMONTH entry, all sharing the same day, so
            // BYMONTH=1,7;BYMONTHDAY=15 gives the 15th of January and the 15th of July. An empty
            // or non-numeric month falls back to startTime's month. A BYMONTHDAY that is absent or
            // not a single integer, such as '1,15', falls back to startTime's day.
            foreach (String monthPart in byMonth.Split(new char[] { ',' }))
            {
                yearly = new AbsoluteYearlyRecurrencePattern();

                int monthNumber = 1;
                if (!string.IsNullOrEmpty(monthPart) && int.TryParse(monthPart, out monthNumber))
                {
                    yearly.Month = (Independentsoft.Exchange.Month)(monthNumber - 1);
                }
                else
                {
                    yearly.Month = (Independentsoft.Exchange.Month)(startTime.Month - 1);
                }

                int dayOfMonth = 1;
                if (!string.IsNullOrEmpty(byMonthDay) && int.TryParse(byMonthDay, out dayOfMonth))
                {
                    yearly.DayOfMonth = dayOfMonth;
                }
                else
                {
                    yearly.DayOfMonth = startTime.Day;
                }

                patterns.Add(yearly);
            }

            return patterns;
        }

        private static System.Collections.Generic.List<TaskRecurrencePattern> GetDailyRegeneration(String interval)
        {
            DailyRegeneratingPattern pattern = new DailyRegeneratingPattern();
            if (interval != null)
            {
                pattern.Interval = int.Parse(interval);
            }
            else
            {
                pattern.Interval = 1;
            }
            return new System.Collections.Generic.List<TaskRecurrencePattern>() { pattern };
        }

        private static System.Collections.Generic.List<RecurrencePattern> GetDailyPatterns(String interval)
        {
            // Produces one daily pattern; a missing INTERVAL means every day.
            DailyRecurrencePattern pattern = new DailyRecurrencePattern();
            if (interval != null)
            {
                pattern.Interval = int.Parse(interval);
            }
            else
            {
                pattern.Interval = 1;
            }
            return new System.Collections.Generic.List<RecurrencePattern>() { pattern };
        }

        private static System.Collections.Generic.List<RecurrencePattern> CreateWeeklyPattern(DateTime startTime, String interval)
        {
            WeeklyRecurrencePattern weekly = new WeeklyRecurrencePattern();
            // The weekday of startTime is converted by numeric value from System.DayOfWeek to the
            // Exchange enum.
            weekly.Days.Add((Independentsoft.Exchange.DayOfWeek)startTime.DayOfWeek);
            if (interval != null)
            {
                weekly.Interval = int.Parse(interval);
            }
            else
            {
                weekly.Interval = 1;
            }
            return new System.Collections.Generic.List<RecurrencePattern>() { weekly };
        }

        private static System.Collections.Generic.List<RecurrencePattern> CreateWeeklyPattern(String byDay, String interval)
        {
            // All BYDAY entries go into one weekly pattern, and repeats are skipped, so 'MO,FR,MO'
            // gives Monday and Friday. Codes are matched exactly by ParseDay.
            String[] dayParts = byDay.Split(new char[] { ',' });
            WeeklyRecurrencePattern weekly = new WeeklyRecurrencePattern();
            foreach (String dayPart in dayParts)
            {
                Independentsoft.Exchange.DayOfWeek day = ParseDay(dayPart);
                if (!weekly.Days.Contains(day))
                {
                    weekly.Days.Add(day);
                }
            }
            if (interval != null)
            {
                weekly.Interval = int.Parse(interval);
            }
            else
            {
                weekly.Interval = 1;
            }
            return new System.Collections.Generic.List<RecurrencePattern>() { weekly };
        }

        private static System.Collections.Generic.List<RecurrencePattern> GetRelativeMonthlyPatterns(String byDay, String dayPosition, String interval)
        {
            RelativeMonthlyRecurrencePattern monthly;

            System.Collections.Generic.List<RecurrencePattern> patterns = new System.Collections.Generic.List<RecurrencePattern>();

            // BYSETPOS decides the shape. When set, it gives one pattern whose position comes from
            // BYSETPOS; when absent, each BYDAY entry becomes its own pattern with its own
            // position. BYDAY=1MO,-1FR gives two patterns, First Monday and Last Friday, each with
            // the rule's interval.
            String[] dayParts = byDay.Split(new char[] { ',' });
            if (!string.IsNullOrEmpty(dayPosition))
            {
                monthly = new RelativeMonthlyRecurrencePattern();
                monthly.DayIndex = ParseDayIndex(dayPosition);
                if (interval != null)
                {
                    monthly.Interval = Int32.Parse(interval);
                }
                else
                {
                    monthly.Interval = 1;
                }
                // The same exact-string match as the yearly case applies here. A single day code
                // is expected when BYSETPOS is set.
                if (byDay.Equals("MO,TU,WE,TH,FR"))
                {
                    monthly.Days.Add(Independentsoft.Exchange.DayOfWeek.Weekday);
                }
                else if (byDay.Equals("SA,SU"))
                {
                    monthly.Days.Add(Independentsoft.Exchange.DayOfWeek.WeekendDay);
                }
                else
                {
                    Independentsoft.Exchange.DayOfWeek day = ParseDay(byDay);
                    if (!monthly.Days.Contains(day))
                    {
                        monthly.Days.Add(day);
                    }
                }
                patterns.Add(monthly);
            }
            else
            {
                foreach (String dayPart in dayParts)
                {
                    System.Text.StringBuilder position, dayName;
                    SplitPosition(dayPart, out position, out dayName);

                    // nummeric Position
                    Independentsoft.Exchange.DayOfWeekIndex index = Independentsoft.Exchange.DayOfWeekIndex.First;
                    if (position.Length > 0)
                    {
                        index = ParseDayIndex(position.ToString());
                    }

                    monthly = new RelativeMonthlyRecurrencePattern();
                    monthly.DayIndex = index;
                    // An entry with only a number leaves Days empty here, unlike the yearly path,
                    // which fills in startTime's weekday.
                    if (dayName.Length > 0)
                    {
                        Independentsoft.Exchange.DayOfWeek day = ParseDay(dayName.ToString());
                        if (!monthly.Days.Contains(day))
                        {
                            monthly.Days.Add(day);
                        }
                    }
                    if (interval != null)
                    {
                        monthly.Interval = int.Parse(interval);
                    }
                    else
                    {
                        monthly.Interval = 1;
                    }
                    patterns.Add(monthly);
                }
            }
            return patterns;
        }

        /// <summary>
        /// Only the exact keys below match, and anything else stays First. "-1" and "5" map to
        /// Last; "5" matches GetDayIndex, so Last survives a round trip.
        /// </summary>
        private static Independentsoft.Exchange.DayOfWeekIndex ParseDayIndex(String d)
        {
            Independentsoft.Exchange.DayOfWeekIndex index = Independentsoft.Exchange.DayOfWeekIndex.First;
            switch (d)
            {
                case "1":
                    index = Independentsoft.Exchange.DayOfWeekIndex.First;
                    break;
                case "2":
                    index = Independentsoft.Exchange.DayOfWeekIndex.Second;
                    break;
                case "3":
                    index = Independentsoft.Exchange.DayOfWeekIndex.Third;
                    break;
                case "4":
                    index = Independentsoft.Exchange.DayOfWeekIndex.Fourth;
                    break;
                case "5":
                    index = Independentsoft.Exchange.DayOfWeekIndex.Last;
                    break;
                case "-1":
                    index = Independentsoft.Exchange.DayOfWeekIndex.Last;
                    break;
                case "2MO":
                    index = Independentsoft.Exchange.DayOfWeekIndex.Third;
                    break;
                case "2TU":
                    index = Independentsoft.Exchange.DayOfWeekIndex.Second;
                    break;
                case "2WE":
                    index = Independentsoft.Exchange.DayOfWeekIndex.First;
                    break;
            }
            return index;
        }

        private static Independentsoft.Exchange.DayOfWeek ParseDay(String d)
        {
            // Matching is exact and case-sensitive, so any other text, lowercase codes included,
            // gives Monday.
            switch (d)
            {
                case "MO":
                    return Independentsoft.Exchange.DayOfWeek.Monday;
                case "TU":
                    return Independentsoft.Exchange.DayOfWeek.Tuesday;
                case "WE":
                    return Independentsoft.Exchange.DayOfWeek.Wednesday;
                case "TH":
                    return Independentsoft.Exchange.DayOfWeek.Thursday;
                case "FR":
                    return Independentsoft.Exchange.DayOfWeek.Friday;
                case "SA":
                    return Independentsoft.Exchange.DayOfWeek.Saturday;
                case "SU":
                    return Independentsoft.Exchange.DayOfWeek.Sunday;
            }
            return Independentsoft.Exchange.DayOfWeek.Monday;
        }

        private static System.Collections.Generic.List<RecurrencePattern> GetAbsoluteMonthlyPatterns(String d, String interval)
        {
            System.Collections.Generic.List<RecurrencePattern> patterns = new System.Collections.Generic.List<RecurrencePattern>();
            // One pattern per BYMONTHDAY entry, each carrying the same interval, so
            // BYMONTHDAY=1,15 gives two patterns. int.Parse throws on an empty or non-numeric
            // entry.
            String[] dayParts = d.Split(new char[] { ',' });

            foreach (String dayPart in dayParts)
            {
                AbsoluteMonthlyRecurrencePattern monthly = new AbsoluteMonthlyRecurrencePattern();
                if (dayParts.Length > 0)
                {
                    int dayOfMonth = int.Parse(dayPart);
                    // Negative days, which count back from the month end, are mapped onto a 31-day
                    // month: -1 becomes 31 and -2 becomes 30.
                    if (dayOfMonth < 0)
                    {
                        dayOfMonth = 32 + dayOfMonth;
                    }
                    monthly.DayOfMonth = dayOfMonth;
                }

                if (interval != null)
                {
                    monthly.Interval = int.Parse(interval);
                }
                else
                {
                    monthly.Interval = 1;
                }

                patterns.Add(monthly);
            }

            return patterns;
        }

        private static System.Collections.Generic.List<RecurrencePattern> GetAbsoluteMonthlyPatterns(DateTime d, String interval)
        {
            System.Collections.Generic.List<RecurrencePattern> patterns = new System.Collections.Generic.List<RecurrencePattern>();
            AbsoluteMonthlyRecurrencePattern monthly = new AbsoluteMonthlyRecurrencePattern();
            // Takes the day of month of startTime; the interval is 1 when INTERVAL is absent.
            monthly.DayOfMonth = d.Day;
            if (interval != null)
            {
                monthly.Interval = Int32.Parse(interval);
            }
            else
            {
                monthly.Interval = 1;
            }
            patterns.Add(monthly);

            return patterns;
        }

        ///<summary>
        ///Build a iCal RecurrenceRange from a Exchange object.
        ///</summary>
        ///
        public static String BuildRecurrenceRange(Independentsoft.Exchange.RecurrenceRange range,
            mireza.Migration.Core.Configuration configuration, DateTime startTime, bool allDay)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();

            // Writes only the end part of a rule: 'COUNT=n' for a numbered range and 'UNTIL=' for
            // an end-date range. A null range, or a range of any other kind, yields an empty
            // string.
            if (range != null)
            {
                if (range is NumberedRecurrenceRange)
                {
                    NumberedRecurrenceRange numbered = (NumberedRecurrenceRange)range;
                    builder.Append(String.Format("COUNT={0}", numbered.OccurrenceCount));
                }
                else if (range is EndDateRecurrenceRange)
                {
                    // The end date is converted to UTC and then moved forward by 23 hours, 59
                    // minutes and 59 seconds. An end date at UTC midnight becomes the last second
                    // of that day, so occurrences starting on it stay inside UNTIL.
                    // ICalHelper.GetZTime formats the result.
                    DateTime endDate = ((EndDateRecurrenceRange)range).EndDate;
                    endDate = endDate.ToUniversalTime();
                    endDate = endDate.AddHours(23);
                    endDate = endDate.AddMinutes(59);
                    endDate = endDate.AddSeconds(59);
                    builder.Append(String.Format("UNTIL={0}", ICalHelper.GetZTime(endDate)));
                }
            }

            return builder.ToString();
        }

        public static String GetModifiedRange(Independentsoft.Exchange.Appointment appointment)
        {
            // Writes two lines: RDATE with the new start of each modified occurrence, then EXDATE
            // with each original start. Both follow the order of ModifiedOccurrences, so the n-th
            // values on the two lines belong together. With no modified occurrences, each line
            // holds only its prefix.
            StringBuilder builder = new StringBuilder("RDATE;VALUE=DATE-TIME:");
            String separator = String.Empty;
            foreach (Occurrence occurrence in appointment.ModifiedOccurrences)
            {
                // The separator is empty for the first value and ',' afterwards, giving 'a,b,c'
                // without a leading comma.
                builder.Append(separator);
                builder.Append(ICalHelper.GetZTime(occurrence.StartTime));
                separator = ",";
            }

            // AppendLine uses Environment.NewLine; BuildRepeatsFromRdate splits on both '\r' and
            // '\n', so either line ending is accepted when this text is read back.
            builder.AppendLine();
            builder.Append("EXDATE;VALUE=DATE-TIME:");
            separator = String.Empty;
            foreach (Occurrence occurrence in appointment.ModifiedOccurrences)
            {
                builder.Append(separator);
                builder.Append(ICalHelper.GetZTime(occurrence.OriginalStartTime));
                separator = ",";
            }

            return builder.ToString();
        }

        public static String GetDeletedRange(Independentsoft.Exchange.Appointment appointment)
        {
            // Writes only an EXDATE line, listing the start time of each deleted occurrence; no
            // RDATE line is written for deleted occurrences.
            StringBuilder builder = new StringBuilder("EXDATE;VALUE=DATE-TIME:");
            String separator = String.Empty;
            foreach (DeletedOccurrence occurrence in appointment.DeletedOccurrences)
            {
                builder.Append(separator);
                builder.Append(ICalHelper.GetZTime(occurrence.StartTime));
                separator = ",";
            }
            return builder.ToString();
        }
    }
}
