/*
 * Translates recurrence rules between Exchange objects from Independentsoft.Exchange and iCalendar
 * RRULE, RDATE and EXDATE text. For writing, BuildICalFromRecurrece picks a builder by pattern
 * type and returns a fragment of semicolon-led parts, BuildRecurrenceRange adds COUNT or UNTIL,
 * and GetModifiedRange and GetDeletedRange write date lists for changed and removed occurrences.
 * For reading, BuildRecurranceFromICal and BuildRegenrationFromICal take the last RRULE; line,
 * split it into named parts and pass them to helpers for each frequency. Each resulting pattern is
 * paired with one range built by getRage. All members are static and share only the logger and the
 * two day-list constants.
 */
using mireza.Common;
using mireza.Migration.Core;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using DayOfWeek = Independentsoft.Exchange.DayOfWeek;

namespace mireza.Migration.ExchangeWS
{
    /// <summary>
    /// Every member is static, and no state is kept between calls apart from the logger.
    /// </summary>
    public class ExchangeICalHelper
    {
        /// <summary>
        /// Used both ways: it is the BYDAY value written for DayOfWeek.Weekday, and it is the set
        /// IsSameDays compares an incoming BYDAY list against to recognise Weekday again.
        /// </summary>
        public const string WEEKDAY_PATTERN = "MO,TU,WE,TH,FR";
        /// <summary>
        /// Counterpart of WEEKDAY_PATTERN for DayOfWeek.WeekendDay, used in the same two places.
        /// </summary>
        public const string WEEKEND_PATTERN = "SA,SU";

        /// <summary>
        /// Only written at Debug level, once for each pattern produced by the two parsing methods.
        /// </summary>
        private static Logger logger = LogManager.GetLogger("ExchangeICalHelper");

        /// <summary>
        /// Maps one Exchange day to its two-letter iCal code. The grouped values have no single
        /// code, so WeekendDay gives "SA" and Weekday gives "MO". Any other value, including
        /// DayOfWeek.Day, falls to the default "MO". The relative builders handle the grouped
        /// values themselves before calling this, so only the weekly builder can reach those cases.
        /// </summary>
        public static string GetICalDay(DayOfWeek day)
        {
            switch (day)
            {
                case DayOfWeek.Sunday:
                    return "SU";

                case DayOfWeek.Monday:
                    return "MO";

                case DayOfWeek.Tuesday:
                    return "TU";

                case DayOfWeek.Wednesday:
                    return "WE";

                case DayOfWeek.Thursday:
                    return "TH";

                case DayOfWeek.Friday:
                    return "FR";

                case DayOfWeek.Saturday:

                    return "SA";

                case DayOfWeek.WeekendDay:
                    return "SA";

                case DayOfWeek.Weekday:
                    return "MO";

                default:
                    return "MO";
            }
        }

        /// <summary>
        /// Returns the month number as text, 1 to 12, for BYMONTH; an unlisted value yields "1".
        /// The parsing side turns the number back into a Month by subtracting one, so "3" becomes
        /// (Month)2.
        /// </summary>
        public static string GetICalMonth(Month month)
        {
            switch (month)
            {
                case Month.January:
                    return "1";

                case Month.February:
                    return "2";

                case Month.March:
                    return "3";

                case Month.April:
                    return "4";

                case Month.May:
                    return "5";

                case Month.June:
                    return "6";

                case Month.July:
                    return "7";

                case Month.August:
                    return "8";

                case Month.September:
                    return "9";

                case Month.October:
                    return "10";

                case Month.November:
                    return "11";

                case Month.December:
                    return "12";

                default:
                    return "1";
            }
        }

        /// <summary>
        /// Turns an occurrence index into the number iCal uses in BYDAY prefixes, BYSETPOS and
        /// BYMONTHDAY: First to Fourth give "1" to "4" and Last gives "-1". GetIndexFromString maps
        /// these five strings back to the same values.
        /// </summary>
        public static string GetDayIndex(DayOfWeekIndex index)
        {
            switch (index)
            {
                case DayOfWeekIndex.First:
                    return "1";

                case DayOfWeekIndex.Second:
                    return "2";

                case DayOfWeekIndex.Third:
                    return "3";

                case DayOfWeekIndex.Fourth:
                    return "4";

                case DayOfWeekIndex.Last:
                    return "-1";

                default:
                    return "1";
            }
        }

        /// <summary>
        /// Writing entry point. It chooses the builder by the runtime type of the pattern. The
        /// result holds only frequency, interval and day or month parts; the end of the series
        /// comes separately from BuildRecurrenceRange.
        /// </summary>
        public static string BuildICalFromRecurrece(RecurrencePattern pattern)
        {
            // Daily and daily regenerating patterns are sent to one builder, and the weekly pair
            // below are sent to another.
            if (pattern is DailyRecurrencePattern || pattern is DailyRegeneratingPattern)
            {
                return buildDailyRecurrencePattern(pattern);
            }
            else if (pattern is WeeklyRecurrencePattern || pattern is WeeklyRegeneratingPattern)
            {
                return buildWeekyRecurrencePattern(pattern);
            }
            else if (pattern is AbsoluteMonthlyRecurrencePattern)
            {
                return buildAbsoluteMonthlyRecurrencePattern(pattern);
            }
            else if (pattern is RelativeMonthlyRecurrencePattern)
            {
                return buildRelativeMonthlyRecurrencePattern(pattern);
            }
            else if (pattern is AbsoluteYearlyRecurrencePattern)
            {
                return buildAbsoluteYearlyRecurrencePattern(pattern);
            }
            else if (pattern is RelativeYearlyRecurrencePattern)
            {
                return buildRelativeYearlyRecurrencePattern(pattern);
            }
            // Reached for any type not tested above, so callers get null rather than an empty
            // string.
            return null;
        }

        /// <summary>
        /// Writes FREQ=YEARLY with the month and the day selection. Example: Month.March, Days
        /// [Tuesday, Thursday] and DayIndex Second give ";FREQ=YEARLY;BYMONTH=3;BYDAY=2TU,2TH;".
        /// </summary>
        private static string buildRelativeYearlyRecurrencePattern(RecurrencePattern v)
        {
            StringBuilder sb = new StringBuilder();
            RelativeYearlyRecurrencePattern pattern = (RelativeYearlyRecurrencePattern)v;

            // No INTERVAL is written for the relative yearly case, matching the absolute yearly
            // case.
            sb.Append(String.Format(";FREQ=YEARLY;BYMONTH={0}", GetICalMonth(pattern.Month)));

            // With no days, only the frequency and month are written and no trailing ';' is added.
            if (pattern.Days.Count > 0)
            {
                string first = ";BYDAY=";

                // A grouped value (Day, Weekday or WeekendDay) ends the loop, so days listed after
                // it are dropped; plain days already written before it stay in the output.
                foreach (DayOfWeek day in pattern.Days)
                {
                    // DayOfWeek.Day writes the index as BYMONTHDAY, so Last gives "BYMONTHDAY=-1".
                    if (day == DayOfWeek.Day)
                    {
                        sb.Append(";BYMONTHDAY=");
                        sb.Append(GetDayIndex(pattern.DayIndex));
                        break;
                    }
                    else if (day == DayOfWeek.Weekday)
                    {
                        sb.Append(first);
                        // The index goes into BYSETPOS. For example, Weekday with Last gives
                        // "BYDAY=MO,TU,WE,TH,FR;BYSETPOS=-1".
                        sb.Append(String.Format("{0};BYSETPOS={1}", WEEKDAY_PATTERN, GetDayIndex(pattern.DayIndex)));
                        break;
                    }
                    else if (day == DayOfWeek.WeekendDay)
                    {
                        sb.Append(first);
                        sb.Append(String.Format("{0};BYSETPOS={1}", WEEKEND_PATTERN, GetDayIndex(pattern.DayIndex)));
                        break;
                    }
                    else
                    {
                        // Each plain day gets the same index prefix, because the pattern holds a
                        // single DayIndex for all of its days.
                        sb.Append(first);
                        sb.Append(GetDayIndex(pattern.DayIndex));
                        sb.Append(GetICalDay(day));
                        // After the first day the prefix becomes a comma, so the list reads
                        // BYDAY=2TU,2TH instead of repeating the key.
                        first = ",";
                    }
                }

                // Closes the part list; this trailing ';' appears only when Days is non-empty.
                sb.Append(";");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes the month and day of month with no INTERVAL and no trailing ';'. Example:
        /// Month.March with DayOfMonth 15 gives ";FREQ=YEARLY;BYMONTH=3;BYMONTHDAY=15".
        /// </summary>
        private static string buildAbsoluteYearlyRecurrencePattern(RecurrencePattern v)
        {
            StringBuilder sb = new StringBuilder();
            AbsoluteYearlyRecurrencePattern pattern = (AbsoluteYearlyRecurrencePattern)v;

            sb.Append(String.Format(";FREQ=YEARLY;BYMONTH={0};BYMONTHDAY={1}", GetICalMonth(pattern.Month), pattern.DayOfMonth));

            return sb.ToString();
        }

        /// <summary>
        /// Uses the same day handling as the relative yearly builder, but puts INTERVAL first and
        /// writes no BYMONTH. Example: Interval 1, Days [Friday] and DayIndex Last give
        /// ";INTERVAL=1;FREQ=MONTHLY;BYDAY=-1FR;".
        /// </summary>
        private static string buildRelativeMonthlyRecurrencePattern(RecurrencePattern v)
        {
            StringBuilder sb = new StringBuilder();
            RelativeMonthlyRecurrencePattern pattern = (RelativeMonthlyRecurrencePattern)v;

            sb.Append(String.Format(";INTERVAL={0};FREQ=MONTHLY", pattern.Interval));

            string first = ";BYDAY=";

            if (pattern.Days.Count > 0)
            {
                foreach (DayOfWeek day in pattern.Days)
                {
                    // A Day entry is written as BYMONTHDAY rather than BYDAY and ends the loop, as
                    // in the yearly builder.
                    if (day == DayOfWeek.Day)
                    {
                        sb.Append(";BYMONTHDAY=");
                        sb.Append(GetDayIndex(pattern.DayIndex));
                        break;
                    }
                    else if (day == DayOfWeek.Weekday)
                    {
                        // Weekday and WeekendDay write the whole day list plus BYSETPOS. When
                        // reading the rule back, getCustomMontlyPattern recognises these lists
                        // with IsSameDays.
                        sb.Append(first);
                        sb.Append(String.Format("{0};BYSETPOS={1}", WEEKDAY_PATTERN, GetDayIndex(pattern.DayIndex)));
                        break;
                    }
                    else if (day == DayOfWeek.WeekendDay)
                    {
                        sb.Append(first);
                        sb.Append(String.Format("{0};BYSETPOS={1}", WEEKEND_PATTERN, GetDayIndex(pattern.DayIndex)));
                        break;
                    }
                    else
                    {
                        sb.Append(first);
                        sb.Append(GetDayIndex(pattern.DayIndex));
                        sb.Append(GetICalDay(day));
                        first = ",";
                    }
                }

                // Trailing separator, added only when at least one day was present.
                sb.Append(";");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Example: Interval 2 with DayOfMonth 15 gives ";INTERVAL=2;BYMONTHDAY=15;FREQ=MONTHLY".
        /// The parts are in a different order from the other builders, but the parsing methods here
        /// look parts up by name, so the order does not matter to them.
        /// </summary>
        private static string buildAbsoluteMonthlyRecurrencePattern(RecurrencePattern v)
        {
            StringBuilder sb = new StringBuilder();
            AbsoluteMonthlyRecurrencePattern pattern = (AbsoluteMonthlyRecurrencePattern)v;

            sb.Append(String.Format(";INTERVAL={0};BYMONTHDAY={1};FREQ=MONTHLY", pattern.Interval, pattern.DayOfMonth));

            return sb.ToString();
        }

        /// <summary>
        /// Lists every day with no index, separated by commas. Example: Interval 1 with Days
        /// [Monday, Wednesday] gives ";INTERVAL=1;FREQ=WEEKLY;BYDAY=MO,WE;". A grouped value in
        /// Days goes through GetICalDay's fallback, so Weekday is written as MO.
        /// </summary>
        private static string buildWeekyRecurrencePattern(RecurrencePattern v)
        {
            StringBuilder sb = new StringBuilder();
            WeeklyRecurrencePattern pattern = (WeeklyRecurrencePattern)v;
            sb.Append(String.Format(";INTERVAL={0};FREQ=WEEKLY", pattern.Interval));

            string first = ";BYDAY=";
            // An empty Days list leaves out BYDAY. Reading the rule back then takes the day from
            // the series start in getCustomWeeklyPattern(start, interval).
            if (pattern.Days.Count > 0)
            {
                foreach (DayOfWeek day in pattern.Days)
                {
                    sb.Append(first);
                    sb.Append(GetICalDay(day));
                    first = ",";
                }
                sb.Append(";");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Only the interval is written; for example, Interval 3 gives ";INTERVAL=3;FREQ=DAILY".
        /// </summary>
        private static string buildDailyRecurrencePattern(RecurrencePattern v)
        {
            StringBuilder sb = new StringBuilder();

            DailyRecurrencePattern pattern = (DailyRecurrencePattern)v;
            sb.Append(String.Format(";INTERVAL={0};FREQ=DAILY", pattern.Interval));

            return sb.ToString();
        }

        /// <summary>
        /// Returns the dates from the first RDATE; or EXDATE; line of the text, or null when there
        /// is no such line. The first six characters of the matching line are dropped and the rest
        /// goes to ICalHelper.GetDateTimes. In text from GetModifiedRange the RDATE line comes
        /// first, so that is the one read. str must not be null, because Split is called on it
        /// directly.
        /// </summary>
        public static List<DateTime> BuildRepeatsFromRdate(string str)
        {
            // Splitting on both CR and LF and removing empty entries treats CRLF, LF and CR line
            // endings alike.
            string[] lines = str.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            string rruleString = null;
            foreach (string line in lines)
            {
                if (line.StartsWith("RDATE;") || line.StartsWith("EXDATE;"))
                {
                    rruleString = line.Substring(6);
                    break;
                }
            }

            if (string.IsNullOrEmpty(rruleString))
                return null;

            // A new null time zone is passed by reference on each call; nothing here reads it
            // after GetDateTimes returns.
            TimeZoneDetail timeZone = null;
            return ICalHelper.GetDateTimes(rruleString, ref timeZone);
        }

        /// <summary>
        /// Turns the iCal text of a series into Exchange recurrences, one Recurrence for each
        /// pattern the helpers return, all sharing the same RecurrenceRange object. Returns null
        /// when there is no usable RRULE; line or the rule has no FREQ. A FREQ value other than the
        /// four handled here gives an empty list.
        /// </summary>
        public static List<Recurrence> BuildRecurranceFromICal(DateTime startTime, string str)
        {
            string[] lines = ICalHelper.RemoveRange(str.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries), "BEGIN:VTIMEZONE");

            string rruleString = null;
            // Scanning in reverse makes the last RRULE; line win when the text holds several. Only
            // lines starting with "RRULE;" match, and Substring(6) removes exactly that prefix.
            foreach (string line in Enumerable.Reverse(lines))
            {
                if (line.StartsWith("RRULE;"))
                {
                    rruleString = line.Substring(6);
                    break;
                }
            }

            if (string.IsNullOrEmpty(rruleString))
                return null;

            // Splits the rule into named parts on ';'. The lookups below read parts that may be
            // absent, and each later test treats a null value as "not given".
            SafeDictionary<string, string> rruleParts = ICalHelper.GetRecurranceParts(rruleString, ';');

            // FREQ is the only required part; without it nothing is built.
            if (!rruleParts.ContainsKey("FREQ"))
                return null;

            string frequency = rruleParts["FREQ"];
            string daysOfWeek = rruleParts["BYDAY"];
            string repeatCount = rruleParts["COUNT"];
            string endDate = rruleParts["UNTIL"];
            string interval = rruleParts["INTERVAL"];
            string byMonth = rruleParts["BYMONTH"];

            string byMonthDay = rruleParts["BYMONTHDAY"];
            string bySetPos = rruleParts["BYSETPOS"];

            List<RecurrencePattern> patterns = new List<RecurrencePattern>();

            switch (frequency)
            {
                case "DAILY":
                    // A daily rule limited by BYDAY is stored as a weekly pattern with interval 1,
                    // so INTERVAL is not used on this path. Example:
                    // FREQ=DAILY;BYDAY=MO,TU,WE,TH,FR gives one WeeklyRecurrencePattern with
                    // Monday to Friday. DateTime.MinValue only fills the parameter, because a
                    // non-null day list never reaches the overload that uses the start date.
                    if (daysOfWeek != null)
                    {
                        patterns = getWeeklyPattern(DateTime.MinValue, daysOfWeek, "1");
                    }
                    else
                    {
                        patterns = getDailyPattern(interval);
                    }

                    break;

                case "WEEKLY":
                    patterns = getWeeklyPattern(startTime, daysOfWeek, interval);

                    break;

                case "MONTHLY":
                    patterns = getMonthlyPattern(startTime, daysOfWeek, byMonthDay, interval, bySetPos);

                    break;

                case "YEARLY":
                    patterns = getYearlyPattern(startTime, daysOfWeek, byMonthDay, byMonth, bySetPos);

                    break;
            }

            // The range is built even when no pattern was produced, so a non-numeric COUNT or an
            // unparsable UNTIL still throws for an unhandled FREQ.
            RecurrenceRange range = getRage(startTime, repeatCount, endDate);

            List<Recurrence> recurrences = new List<Recurrence>();

            // Patterns keep the order the helpers returned them in, for example one per BYMONTH
            // entry for yearly rules.
            foreach (RecurrencePattern pattern in patterns)
            {
                logger.Debug(string.Format("BuildRecurranceFromICal: PATTERN {0}, RANGE {1}", pattern.ToString(), range.ToString()));

                Recurrence recurrence = new Recurrence();
                recurrence.Pattern = pattern;
                recurrence.Range = range;

                recurrences.Add(recurrence);
            }

            return recurrences;
        }

        /// <summary>
        /// Task version of BuildRecurranceFromICal. It uses the same RRULE; search and FREQ check,
        /// but reads only FREQ, COUNT, UNTIL and INTERVAL, so BYDAY, BYMONTH and similar parts have
        /// no effect. Each handled frequency yields one regenerating pattern; any other frequency
        /// gives an empty list.
        /// </summary>
        public static List<TaskRecurrence> BuildRegenrationFromICal(DateTime startTime, string str)
        {
            string[] lines = ICalHelper.RemoveRange(str.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries), "BEGIN:VTIMEZONE");

            string rruleString = null;
            foreach (string line in Enumerable.Reverse(lines))
            {
                if (line.StartsWith("RRULE;"))
                {
                    rruleString = line.Substring(6);
                    break;
                }
            }

            if (string.IsNullOrEmpty(rruleString))
                return null;

            SafeDictionary<string, string> rruleParts = ICalHelper.GetRecurranceParts(rruleString, ';');

            if (!rruleParts.ContainsKey("FREQ"))
                return null;

            string frequency = rruleParts["FREQ"];
            string repeatCount = rruleParts["COUNT"];
            string endDate = rruleParts["UNTIL"];
            string interval = rruleParts["INTERVAL"];

            List<TaskRecurrencePattern> patterns = new List<TaskRecurrencePattern>();

            // Example: FREQ=MONTHLY;INTERVAL=2 gives one MonthlyRegeneratingPattern with Interval
            // 2. With INTERVAL absent, the interval is 1.
            switch (frequency)
            {
                case "DAILY":
                    patterns = getDailyRegeneratingPattern(interval);

                    break;

                case "WEEKLY":
                    patterns = getWeeklyRegeneratingPattern(interval);

                    break;

                case "MONTHLY":
                    patterns = getMonthlyRegeneratingPattern(interval);

                    break;

                case "YEARLY":
                    patterns = getYearlyRegeneratingPattern(interval);

                    break;
            }

            RecurrenceRange range = getRage(startTime, repeatCount, endDate);

            List<TaskRecurrence> recurrences = new List<TaskRecurrence>();

            foreach (TaskRecurrencePattern pattern in patterns)
            {
                logger.Debug(string.Format("BuildRecurranceFromICal: PATTERN {0}, RANGE {1}", pattern.ToString(), range.ToString()));

                TaskRecurrence recurrence = new TaskRecurrence();
                recurrence.Pattern = pattern;
                recurrence.Range = range;

                recurrences.Add(recurrence);
            }

            return recurrences;
        }

        /// <summary>
        /// BYDAY wins when present; otherwise the series start supplies the single weekday.
        /// </summary>
        private static List<RecurrencePattern> getWeeklyPattern(DateTime start, string days, string interval)
        {
            if (days != null)
            {
                return getCustomWeeklyPattern(days, interval);
            }
            else
            {
                return getCustomWeeklyPattern(start, interval);
            }
        }

        /// <summary>
        /// INTERVAL must be an integer if present, or Int32.Parse throws a FormatException that
        /// propagates out of the calling parse method. An absent INTERVAL means every week.
        /// </summary>
        private static List<TaskRecurrencePattern> getWeeklyRegeneratingPattern(string interval)
        {
            WeeklyRegeneratingPattern pattern = new WeeklyRegeneratingPattern();
            if (interval != null)
            {
                pattern.Interval = Int32.Parse(interval);
            }
            else
            {
                pattern.Interval = 1;
            }

            return new List<TaskRecurrencePattern>() { pattern };
        }

        /// <summary>
        /// Follows the same interval rule as the weekly regenerating helper: null means 1.
        /// </summary>
        private static List<TaskRecurrencePattern> getMonthlyRegeneratingPattern(string interval)
        {
            MonthlyRegeneratingPattern pattern = new MonthlyRegeneratingPattern();
            if (interval != null)
            {
                pattern.Interval = Int32.Parse(interval);
            }
            else
            {
                pattern.Interval = 1;
            }

            return new List<TaskRecurrencePattern>() { pattern };
        }

        /// <summary>
        /// Follows the same interval rule again: null means every year.
        /// </summary>
        private static List<TaskRecurrencePattern> getYearlyRegeneratingPattern(string interval)
        {
            YearlyRegeneratingPattern pattern = new YearlyRegeneratingPattern();
            if (interval != null)
            {
                pattern.Interval = Int32.Parse(interval);
            }
            else
            {
                pattern.Interval = 1;
            }

            return new List<TaskRecurrencePattern>() { pattern };
        }

        /// <summary>
        /// COUNT takes precedence, so a rule with both COUNT and UNTIL becomes a numbered range.
        /// Example: COUNT=10 gives NumberedRecurrenceRange(start, 10). A rule with neither part
        /// gives a range with no end.
        /// </summary>
        private static RecurrenceRange getRage(DateTime start, string repeatCount, string endDate)
        {
            RecurrenceRange range;

            if (repeatCount != null)
            {
                range = new NumberedRecurrenceRange(start, Int32.Parse(repeatCount));
            }
            else if (endDate != null)
            {
                try
                {
                    // UNTIL is tried first as UTC with a trailing Z, then as a floating local
                    // time or a date-only value like 20240131. Any other form makes the
                    // second ParseExact throw out of this method. The Z form is parsed with
                    // DateTimeStyles.None, so the result has Kind Unspecified and is not converted
                    // to local time.
                    range = new EndDateRecurrenceRange(start, DateTime.ParseExact(endDate, "yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture, DateTimeStyles.None));
                }
                catch (Exception){
                    range = new EndDateRecurrenceRange(start, DateTime.ParseExact(endDate, new string[] { "yyyyMMdd'T'HHmmss", "yyyyMMdd" }, CultureInfo.InvariantCulture, DateTimeStyles.None));                    
                }
            }
            else
            {
                range = new NoEndRecurrenceRange(start);
            }

            return range;
        }

        /// <summary>
        /// Chooses between absolute and relative yearly patterns based on which parts are present.
        /// With nothing given, or with BYDAY but no BYMONTH, it yields one absolute pattern on the
        /// start's day and month, so in the second case BYDAY is not used. Without BYDAY, the
        /// absolute overload builds one pattern for each BYMONTH entry. With both BYDAY and
        /// BYMONTH, relative patterns are built for each month.
        /// </summary>
        private static List<RecurrencePattern> getYearlyPattern(DateTime start, string days, string byMonthDay, string byMonth, string bySetPos)
        {
            if (string.IsNullOrEmpty(byMonth) && string.IsNullOrEmpty(byMonthDay) && string.IsNullOrEmpty(days))
            {
                return CustomYearlyPattern(start);
            }
            else if (string.IsNullOrEmpty(days))
            {
                return CustomYearlyPattern(start, byMonth, byMonthDay);
            }
            else if (string.IsNullOrEmpty(byMonth))
            {
                return CustomYearlyPattern(start);
            }
            else
            {
                List<RecurrencePattern> collection = new List<RecurrencePattern>();
                // Each listed month produces its own patterns. For example, BYMONTH=3,9 with
                // BYDAY=2TU gives two patterns, both Second Tuesday, one for each month.
                string[] months = byMonth.Split(new char[] { ',' });
                foreach (string byMonthStr in months)
                {
                    RelativeYearlyRecurrencePattern pattern;
                    DayOfWeekIndex index;
                    DayOfWeek dayOfWeek;
                    int mon = 1;
                    Month month = 0;

                    // A month that is empty or not a number falls back to the start's month. A
                    // number is shifted down by one, so "3" gives (Month)2, matching what
                    // GetICalMonth reads as "3".
                    if (!string.IsNullOrEmpty(byMonthStr) && int.TryParse(byMonthStr, out mon))
                    {
                        month = (Month)(mon - 1);
                    }
                    else
                    {
                        month = (Month)(start.Month - 1);
                    }


                    // With BYSETPOS, the index comes from BYSETPOS and the whole BYDAY list
                    // becomes one day value, giving a single pattern for this month.
                    if (!string.IsNullOrEmpty(bySetPos))
                    {
                        pattern = new RelativeYearlyRecurrencePattern();
                        pattern.DayIndex = GetIndexFromString(bySetPos);
                        pattern.Month = month;
                        // This is the same test as in the monthly path: the weekend or weekday
                        // list is recognised in any order.
                        if (IsSameDays(days, ExchangeICalHelper.WEEKEND_PATTERN))
                        {
                            pattern.Days.Add(DayOfWeek.WeekendDay);
                        }
                        else if (IsSameDays(days, ExchangeICalHelper.WEEKDAY_PATTERN))
                        {
                            pattern.Days.Add(DayOfWeek.Weekday);
                        }
                        else
                        {
                            dayOfWeek = BuildDayOfWeekFromString(days);
                            if (!pattern.Days.Contains(dayOfWeek))
                            {
                                pattern.Days.Add(dayOfWeek);
                            }
                        }

                        collection.Add(pattern);
                    }
                    else
                    {
                        // Without BYSETPOS, each BYDAY entry carries its own index, so every entry
                        // becomes a separate pattern for this month.
                        string[] daysOfWeek = days.Split(new char[] { ',' });

                        foreach (string day in daysOfWeek)
                        {
                            StringBuilder indexBuilder, dayBuilder;
                            StringSplitter(day, out indexBuilder, out dayBuilder);

                            // An entry with no digits keeps the zero index value;
                            // GetIndexFromString is not called for it.
                            index = 0;
                            if (indexBuilder.Length > 0)
                            {
                                index = GetIndexFromString(indexBuilder.ToString());
                            }

                            RelativeYearlyRecurrencePattern pattern2 = new RelativeYearlyRecurrencePattern();
                            pattern2.DayIndex = index;
                            pattern2.Month = month;

                            if (dayBuilder.Length > 0)
                            {
                                dayOfWeek = BuildDayOfWeekFromString(dayBuilder.ToString());
                                if (!pattern2.Days.Contains(dayOfWeek))
                                {
                                    pattern2.Days.Add(dayOfWeek);
                                }
                            }
                            else
                            {
                                // An entry with only an index, such as "2", takes the weekday of
                                // the series start; the cast converts System.DayOfWeek by its
                                // numeric value.
                                dayOfWeek = (DayOfWeek)start.DayOfWeek;
                                if (!pattern2.Days.Contains(dayOfWeek))
                                {
                                    pattern2.Days.Add(dayOfWeek);
                                }
                            }

                            collection.Add(pattern2);
                        }
                    }
                }

                return collection;
            }
        }

        /// <summary>
        /// Splits an iCal BYDAY entry into index and day by character type: digits and '-' go to
        /// index and everything else goes to day, wherever they appear in the entry. Example:
        /// "-1FR" gives "-1" and "FR", while "2" gives "2" and an empty day.
        /// </summary>
        private static void StringSplitter(string input, out StringBuilder index, out StringBuilder day)
        {
            index = new StringBuilder();
            day = new StringBuilder();

            for (int i = 0; i < input.Length; i++)
            {
                char c = input[i];
                if (char.IsDigit(c) || c.Equals('-'))
                {
                    index.Append(c);
                }
                else
                {
                    day.Append(c);
                }
            }
        }

        /// <summary>
        /// Builds the absolute yearly pattern from the start date alone. For example, start.Day 15
        /// and start.Month 3 give DayOfMonth 15 and (Month)2.
        /// </summary>
        private static List<RecurrencePattern> CustomYearlyPattern(DateTime start)
        {
            AbsoluteYearlyRecurrencePattern pattern = new AbsoluteYearlyRecurrencePattern();
            pattern.DayOfMonth = start.Day;
            pattern.Month = (Month)(start.Month - 1);

            return new List<RecurrencePattern>() { pattern };
        }

        /// <summary>
        /// Builds one absolute pattern for each BYMONTH entry, all with the same day of month.
        /// </summary>
        private static List<RecurrencePattern> CustomYearlyPattern(DateTime start, string byMonth, string byMonthDay)
        {
            AbsoluteYearlyRecurrencePattern pattern;
            List<RecurrencePattern> collection = new List<RecurrencePattern>();
            string[] months = byMonth.Split(new char[] { ',' });

            foreach (string byMonthStr in months)
            {
                pattern = new AbsoluteYearlyRecurrencePattern();

                int mon = 1;

                if (!string.IsNullOrEmpty(byMonthStr) && int.TryParse(byMonthStr, out mon))
                {
                    pattern.Month = (Month)(mon - 1);
                }
                else
                {
                    pattern.Month = (Month)(start.Month - 1);
                }

                int day = 1;

                // BYMONTHDAY is parsed as a single number. A list such as "1,15" fails TryParse,
                // so every pattern then uses start.Day instead.
                if (!string.IsNullOrEmpty(byMonthDay) && int.TryParse(byMonthDay, out day))
                {
                    pattern.DayOfMonth = day;
                }
                else
                {
                    pattern.DayOfMonth = start.Day;
                }

                collection.Add(pattern);
            }

            return collection;
        }

        /// <summary>
        /// A null INTERVAL means the task regenerates every day.
        /// </summary>
        private static List<TaskRecurrencePattern> getDailyRegeneratingPattern(string interval)
        {
            DailyRegeneratingPattern pattern = new DailyRegeneratingPattern();
            if (interval != null)
            {
                pattern.Interval = Int32.Parse(interval);
            }
            else
            {
                pattern.Interval = 1;
            }

            return new List<TaskRecurrencePattern>() { pattern };
        }

        /// <summary>
        /// A null INTERVAL means every day; a non-numeric one makes Int32.Parse throw.
        /// </summary>
        private static List<RecurrencePattern> getDailyPattern(string interval)
        {

            DailyRecurrencePattern pattern = new DailyRecurrencePattern();
            if (interval != null)
            {
                pattern.Interval = Int32.Parse(interval);
            }
            else
            {
                pattern.Interval = 1;
            }

            return new List<RecurrencePattern>() { pattern };
        }

        /// <summary>
        /// Used when a weekly rule has no BYDAY: the series start supplies the only day.
        /// </summary>
        private static List<RecurrencePattern> getCustomWeeklyPattern(DateTime start, string interval)
        {
            WeeklyRecurrencePattern pattern = new WeeklyRecurrencePattern();
            pattern.Days.Add((DayOfWeek)start.DayOfWeek);

            if (interval != null)
            {
                pattern.Interval = Int32.Parse(interval);
            }
            else
            {
                pattern.Interval = 1;
            }

            return new List<RecurrencePattern>() { pattern };
        }

        /// <summary>
        /// Reads every BYDAY code into one weekly pattern. Repeated codes collapse into one day. An
        /// unknown or indexed code such as "2MO" maps to Monday, so "MO,XX" yields only Monday.
        /// </summary>
        private static List<RecurrencePattern> getCustomWeeklyPattern(string days, string interval)
        {
            string[] day_of_weeks = days.Split(new char[] { ',' });
            WeeklyRecurrencePattern pattern = new WeeklyRecurrencePattern();

            foreach (string day_of_week in day_of_weeks)
            {
                DayOfWeek dayOfWeek = BuildDayOfWeekFromString(day_of_week);

                if (!pattern.Days.Contains(dayOfWeek))
                {
                    pattern.Days.Add(dayOfWeek);
                }
            }

            if (interval != null)
            {
                pattern.Interval = Int32.Parse(interval);
            }
            else
            {
                pattern.Interval = 1;
            }

            return new List<RecurrencePattern>() { pattern };
        }

        /// <summary>
        /// BYDAY takes priority over BYMONTHDAY. With neither, the pattern repeats on the start's
        /// day of month.
        /// </summary>
        private static List<RecurrencePattern> getMonthlyPattern(DateTime start, string days, string byMonthDay, string interval, string bySetPos)
        {
            if (days != null)
            {
                return getCustomMontlyPattern(days, bySetPos, interval);
            }
            else if (byMonthDay != null)
            {
                return getCustomMontlyPattern(start, byMonthDay, interval);
            }
            else
            {
                return getCustomMontlyPattern(start, interval);
            }
        }

        /// <summary>
        /// Accepts the five values GetDayIndex writes, plus the suffixed forms "1st", "2nd" and
        /// "3rd". Anything else, such as "5", "0" or "-2", becomes First.
        /// </summary>
        private static DayOfWeekIndex GetIndexFromString(string index)
        {
            DayOfWeekIndex day = 0;

            switch (index)
            {
                case "1":
                    day = DayOfWeekIndex.First;
                    break;

                case "2":
                    day = DayOfWeekIndex.Second;
                    break;

                case "3":
                    day = DayOfWeekIndex.Third;
                    break;

                case "4":
                    day = DayOfWeekIndex.Fourth;
                    break;

                case "-1":
                    day = DayOfWeekIndex.Last;
                    break;

                case "1st":
                    day = DayOfWeekIndex.First;
                    break;

                case "2nd":
                    day = DayOfWeekIndex.Second;
                    break;

                case "3rd":
                    day = DayOfWeekIndex.Third;
                    break;

                default:
                    day = DayOfWeekIndex.First;
                    break;
            }

            return day;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "mo", " MO" and "2MO" all fall to the default
        /// Monday.
        /// </summary>
        private static DayOfWeek BuildDayOfWeekFromString(string day)
        {
            switch (day)
            {
                case "SU":
                    return DayOfWeek.Sunday;

                case "MO":
                    return DayOfWeek.Monday;

                case "TU":
                    return DayOfWeek.Tuesday;

                case "WE":
                    return DayOfWeek.Wednesday;

                case "TH":
                    return DayOfWeek.Thursday;

                case "FR":
                    return DayOfWeek.Friday;

                case "SA":
                    return DayOfWeek.Saturday;

                default:
                    return DayOfWeek.Monday;
            }
        }

        /// <summary>
        /// Compares the two comma-separated lists as sets, ignoring order and repeats, so
        /// "SU,SA,SA" matches "SA,SU". Items are compared exactly, so spaces or lower case make
        /// them differ.
        /// </summary>
        private static bool IsSameDays(string days, string pattern)
        {
            return new HashSet<string>(days.Split(',')).SetEquals(pattern.Split(','));
        }

        /// <summary>
        /// Builds relative monthly patterns from BYDAY. With BYSETPOS there is one pattern for the
        /// whole list. Without it there is one pattern per entry; for example, "1MO,3MO" gives
        /// First Monday and Third Monday as two patterns, each with the same interval.
        /// </summary>
        private static List<RecurrencePattern> getCustomMontlyPattern(string days, string bySetPos, string interval)
        {
            RelativeMonthlyRecurrencePattern pattern;
            List<RecurrencePattern> collection = new List<RecurrencePattern>();
            DayOfWeek dayOfWeek;
            string[] week_of_days = days.Split(new char[] { ',' });

            if (!string.IsNullOrEmpty(bySetPos))
            {
                pattern = new RelativeMonthlyRecurrencePattern();
                pattern.DayIndex = GetIndexFromString(bySetPos);

                if (interval != null)
                {
                    pattern.Interval = Int32.Parse(interval);
                }
                else
                {
                    pattern.Interval = 1;
                }

                // With BYSETPOS, the BYDAY list is compared as a set against the weekday and
                // weekend lists, so "SA,SU" and "SU,SA" both match. Any other list falls through
                // to BuildDayOfWeekFromString, which maps it to Monday.
                if (IsSameDays(days, ExchangeICalHelper.WEEKEND_PATTERN))
                {
                    pattern.Days.Add(DayOfWeek.WeekendDay);
                }
                else if (IsSameDays(days, ExchangeICalHelper.WEEKDAY_PATTERN))
                {
                    pattern.Days.Add(DayOfWeek.Weekday);
                }
                else
                {
                    dayOfWeek = BuildDayOfWeekFromString(days);
                    if (!pattern.Days.Contains(dayOfWeek))
                    {
                        pattern.Days.Add(dayOfWeek);
                    }
                }

                collection.Add(pattern);
            }
            else
            {
                foreach (string activeDay in week_of_days)
                {
                    StringBuilder indexBuilder, dayBuilder;
                    StringSplitter(activeDay, out indexBuilder, out dayBuilder);

                    DayOfWeekIndex index = 0;

                    if (indexBuilder.Length > 0)
                    {
                        index = GetIndexFromString(indexBuilder.ToString());
                    }

                    pattern = new RelativeMonthlyRecurrencePattern();
                    pattern.DayIndex = index;

                    // An entry with no letters leaves Days empty on its pattern; unlike the yearly
                    // path, the start's weekday is not filled in.
                    if (dayBuilder.Length > 0)
                    {
                        dayOfWeek = BuildDayOfWeekFromString(dayBuilder.ToString());
                        if (!pattern.Days.Contains(dayOfWeek))
                        {
                            pattern.Days.Add(dayOfWeek);
                        }
                    }

                    if (interval != null)
                    {
                        pattern.Interval = Int32.Parse(interval);
                    }
                    else
                    {
                        pattern.Interval = 1;
                    }

                    collection.Add(pattern);
                }
            }

            return collection;
        }

        /// <summary>
        /// Builds one absolute monthly pattern for each BYMONTHDAY entry, so "1,15" gives patterns
        /// on day 1 and day 15. Each entry must be an integer, or Int32.Parse throws.
        /// </summary>
        private static List<RecurrencePattern> getCustomMontlyPattern(DateTime start, string repeatDay, string interval)
        {
            AbsoluteMonthlyRecurrencePattern pattern;
            List<RecurrencePattern> patterns = new List<RecurrencePattern>();

            string[] monthDays = repeatDay.Split(new char[] { ',' });
            foreach (string day in monthDays)
            {
                pattern = new AbsoluteMonthlyRecurrencePattern();

                if (monthDays.Length != 0)
                {
                    int rDay = Int32.Parse(day);
                    // Negative days count back from 32, so -1 becomes 31 and -2 becomes 30; the
                    // offset is fixed rather than taken from any month's length. A BYMONTHDAY=-1
                    // written by the relative monthly builder therefore reads back as DayOfMonth
                    // 31.
                    if (rDay < 0)
                        rDay = 32 + rDay;

                    pattern.DayOfMonth = rDay;
                }

                if (interval != null)
                {
                    pattern.Interval = Int32.Parse(interval);
                }
                else
                {
                    pattern.Interval = 1;
                }
                patterns.Add(pattern);
            }
            return patterns;
        }

        /// <summary>
        /// Fallback when there is neither BYDAY nor BYMONTHDAY: the pattern repeats on the start's
        /// day of month.
        /// </summary>
        private static List<RecurrencePattern> getCustomMontlyPattern(DateTime start, string interval)
        {
            List<RecurrencePattern> patterns = new List<RecurrencePattern>();

            AbsoluteMonthlyRecurrencePattern pattern = new AbsoluteMonthlyRecurrencePattern();
            pattern.DayOfMonth = start.Day;

            if (interval != null)
            {
                pattern.Interval = Int32.Parse(interval);
            }
            else
            {
                pattern.Interval = 1;
            }

            patterns.Add(pattern);

            return patterns;
        }

        /// <summary>
        /// Writes the end of a series as a rule part: ";COUNT=n" for a numbered range, ";UNTIL="
        /// with a UTC time for an end-date range, and an empty string for a null range or any other
        /// range type, such as one with no end.
        /// </summary>
        public static string BuildRecurrenceRange(RecurrenceRange range, Configuration configuration, DateTime startTime, bool allDay)
        {
            StringBuilder sb = new StringBuilder();

            if(range != null)
            {
                if(range is NumberedRecurrenceRange)
                {
                    NumberedRecurrenceRange numberRange = (NumberedRecurrenceRange)range;

                    sb.Append(string.Format(";COUNT={0}", numberRange.OccurrenceCount));
                }
                else if( range is EndDateRecurrenceRange)
                {
                    EndDateRecurrenceRange endDate = (EndDateRecurrenceRange)range;
                    DateTime _end = endDate.EndDate;

                    // ToUniversalTime treats a Kind of Unspecified as local time and leaves a Utc
                    // value unchanged. The conversion happens before the time of day is added, so
                    // the added hours are counted in UTC.
                    _end = _end.ToUniversalTime();
                    // Pushes the limit to the last second of that day, so an occurrence later on
                    // the end date is still included. Example: midnight UTC becomes 23:59:59 UTC.
                    _end = _end.AddHours(23);
                    _end = _end.AddMinutes(59);
                    _end = _end.AddSeconds(59);

                    sb.Append(string.Format(";UNTIL={0}", ICalHelper.GetZTime(_end)));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes two lines for the changed occurrences of a series: RDATE; with each new start and
        /// EXDATE; with each original start. Both loops walk ModifiedOccurrences in the same order,
        /// so the n-th RDATE value and the n-th EXDATE value belong to the same occurrence. With no
        /// modified occurrences, the result is just the two prefixes.
        /// </summary>
        public static string GetModifiedRange(Appointment appointment)
        {
            StringBuilder sb = new StringBuilder("RDATE;");
            // Starts empty so that the first value is not preceded by a comma.
            string separator = string.Empty;
            foreach (Occurrence ocurrence in appointment.ModifiedOccurrences)
            {
                sb.Append(separator);
                sb.Append(ICalHelper.GetZTime(ocurrence.StartTime));
                separator = ",";
            }
            // AppendLine uses Environment.NewLine; BuildRepeatsFromRdate splits on both CR and LF,
            // so either form reads back.
            sb.AppendLine();
            sb.Append("EXDATE;");

            // The separator is reset here; otherwise the EXDATE list would open with a comma.
            separator = string.Empty;
            foreach (Occurrence ocurrence in appointment.ModifiedOccurrences)
            {
                sb.Append(separator);
                sb.Append(ICalHelper.GetZTime(ocurrence.OriginalStartTime));
                separator = ",";
            }

            return sb.ToString();
        }

        /// <summary>
        /// Lists the start of every deleted occurrence after "EXDATE;". An appointment with no
        /// deleted occurrences yields "EXDATE;" alone.
        /// </summary>
        public static string GetDeletedRange(Appointment appointment)
        {
            StringBuilder sb = new StringBuilder("EXDATE;");
            string separator = string.Empty;
            foreach (DeletedOccurrence ocurrence in appointment.DeletedOccurrences)
            {
                sb.Append(separator);
                sb.Append(ICalHelper.GetZTime(ocurrence.StartTime));
                separator = ",";
            }

            return sb.ToString();
        }
    }
}
