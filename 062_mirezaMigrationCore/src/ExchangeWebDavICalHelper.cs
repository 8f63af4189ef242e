/*
 * Turns an Exchange recurrence pattern into iCalendar text. The output is a start/end block from
 * ICalHelper, an RRULE line built from the pattern type, an UNTIL or COUNT end condition, and
 * optionally an ExDate line for deleted occurrences. Exchange dates arrive as unsigned minute
 * counts from 1 January 1601 and are converted before formatting. The class keeps no state, and
 * each call builds its output in a fresh StringBuilder.
 */
using mireza.Common;
using System;
using System.Text;

namespace mireza.Migration.Core
{
    public class ExchangeWebDavICalHelper
    {
        #region Constructors

        public ExchangeWebDavICalHelper() { }
        #endregion Constructors

        /// <summary>
        /// Tasks take both start and end from the pattern's own StartDate, so the two are the same
        /// instant. Appointments use the item's StartDate and EndDate with the all-day flag. Each
        /// recurrence part ends in ';' so the end condition can be appended straight after it.
        /// </summary>
        public string BuildICalRecurrence(InternalRepeatingItem item, RecurrencePatternStruct rpPattern, bool isTask, bool generateExDates = true)
        {
            StringBuilder sb = new StringBuilder();
            if (isTask)
            {
                sb.Append(ICalHelper.BuildICalStartEnd(ConvertExchangeDateTimeToDotNetDateTime(rpPattern.StartDate),
                ConvertExchangeDateTimeToDotNetDateTime(rpPattern.StartDate), isTask, null));
            }
            else if (item.AllDay)
            {
                sb.Append(ICalHelper.BuildICalStartEnd(item.StartDate,
                item.EndDate, true, null));
            }
            else
            {
                sb.Append(ICalHelper.BuildICalStartEnd(item.StartDate,
                item.EndDate, false, null));
            }

            sb.Append("RRULE:");
            // Only Day, Week, Month, MonthEnd and NthMonth add a rule. Any other pattern type
            // leaves 'RRULE:' followed directly by the end condition.
            switch ((eStatusRPType)rpPattern.PatternType)
            {
                case eStatusRPType.Day:
                    sb.Append(BuildICalDay(rpPattern));
                    break;

                case eStatusRPType.Week:
                    sb.Append(BuildICalWeek(rpPattern));
                    break;

                case eStatusRPType.Month:
                case eStatusRPType.MonthEnd:
                    // A Yearly frequency gives FREQ=YEARLY with BYMONTH taken from the start
                    // month. Otherwise the rule is FREQ=MONTHLY with the pattern's day of month in
                    // BYMONTHDAY.
                    if (rpPattern.RecurFrequency == (ushort)eStatusRecurInterval.Yearly)
                    {
                        sb.Append(BuildICalNthMonth(rpPattern));
                    }
                    else
                    {
                        sb.Append(BuildICalNthMonthEnd(rpPattern));
                    }

                    break;

                case eStatusRPType.NthMonth:
                    // Yearly gives FREQ=YEARLY with BYMONTH set to the start month, plus BYDAY and
                    // BYSETPOS. Otherwise the rule is FREQ=MONTHLY with the pattern's Period as
                    // interval, plus BYDAY and BYSETPOS.
                    if (rpPattern.RecurFrequency == (ushort)eStatusRecurInterval.Yearly)
                    {
                        sb.Append(BuildICalMonthEnd(rpPattern));
                    }
                    else
                    {
                        sb.Append(BuildICalMonth(rpPattern));
                    }

                    break;
            }

            // AfterDate adds UNTIL with the end date in ICalHelper's Z-time form, and
            // AfterNOccurrences adds COUNT. Any other end type only closes the line with a Windows
            // line ending, which leaves an open-ended rule.
            switch (rpPattern.EndType)
            {
                case (uint)eStatusRptEndType.AfterDate:
                    sb.AppendWindowsEndOfLine($"UNTIL={ConvertExchangeDateTimeToICalTime(rpPattern.EndDate)}");
                    break;

                case (uint)eStatusRptEndType.AfterNOccurrences:
                    sb.AppendWindowsEndOfLine($"COUNT={rpPattern.OccurrenceCount}");
                    break;

                default:
                    sb.AppendWindowsEndOfLine();
                    break;
            }

            if (generateExDates
                && rpPattern.DeletedInstanceCount > 0)
            {
                sb.Append("ExDate;TZID=W.Europe Standard Time:");

                // Empty before the first date and a comma afterwards, so dates are joined with no
                // leading or trailing separator.
                string s = string.Empty;

                foreach (uint dt in rpPattern.DeletedInstanceDates)
                {
                    sb.Append(s);

                    DateTime date = ConvertExchangeDateTimeToDotNetDateTime(dt);
                    // Keeps the deleted instance's calendar day but replaces its time with the
                    // item's start time. For example, an item starting at 09:30 gives the date
                    // plus 570 minutes.
                    date = date.Date.AddMinutes(item.StartDate.Hour * 60 + item.StartDate.Minute);

                    sb.Append(ICalHelper.GetZTime(date));
                    s = ",";
                }

                sb.AppendWindowsEndOfLine();
            }
            return sb.ToString();
        }

        private string BuildICalDay(RecurrencePatternStruct rpPattern)
        {
            // Period is divided as minutes, so 2880 divided by 60 and then by 24 gives INTERVAL=2.
            return string.Format("FREQ=DAILY;INTERVAL={0};", (int)(rpPattern.Period / 60 / 24));
        }

        private string BuildICalMonth(RecurrencePatternStruct rpPattern)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(string.Format("FREQ=MONTHLY;INTERVAL={0};", rpPattern.Period));
            BuildICalExchangeDayOffWeek(rpPattern.PatternTypeSpecific.MonthNthRecurrencePatternDayOfWeek, sb);
            sb.Append(string.Format(";BYSETPOS={0};", GetNthRepetition(rpPattern.PatternTypeSpecific.MonthNthRecurrencePatternN)));

            return sb.ToString();
        }

        private string BuildICalMonthEnd(RecurrencePatternStruct rpPattern)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(string.Format("FREQ=YEARLY;INTERVAL=1;BYMONTH={0};", ConvertExchangeDateTimeToDotNetDateTime(rpPattern.StartDate).Month));
            BuildICalExchangeDayOffWeek(rpPattern.PatternTypeSpecific.MonthNthRecurrencePatternDayOfWeek, sb);
            sb.Append(string.Format(";BYSETPOS={0};", GetNthRepetition(rpPattern.PatternTypeSpecific.MonthNthRecurrencePatternN)));

            return sb.ToString();
        }

        /// <summary>
        /// Value 5 becomes -1, which in iCalendar BYSETPOS means the last match in the set. Every
        /// other value is written as its own number.
        /// </summary>
        private string GetNthRepetition(uint monthNthRecurrencePatternN)
        {
            if (monthNthRecurrencePatternN == 5)
            {
                return "-1";
            }
            else
            {
                return monthNthRecurrencePatternN.ToString();
            }
        }

        private string BuildICalNthMonth(RecurrencePatternStruct rpPattern)
        {
            // Uses only the start date's month; for example, a start in March gives BYMONTH=3.
            return string.Format("FREQ=YEARLY;INTERVAL=1;BYMONTH={0};", ConvertExchangeDateTimeToDotNetDateTime(rpPattern.StartDate).Month, rpPattern.PatternTypeSpecific.MonthRecurrencePattern);
        }

        private string BuildICalNthMonthEnd(RecurrencePatternStruct rpPattern)
        {
            return string.Format("FREQ=MONTHLY;INTERVAL={0};BYMONTHDAY={1};", rpPattern.Period, rpPattern.PatternTypeSpecific.MonthRecurrencePattern);
        }

        private string BuildICalWeek(RecurrencePatternStruct rpPattern)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(string.Format("FREQ=WEEKLY;INTERVAL={0};", rpPattern.Period));
            BuildICalExchangeDayOffWeek(rpPattern.PatternTypeSpecific.WeekRecurrencePattern, sb);
            sb.Append(";");

            return sb.ToString();
        }

        /// <summary>
        /// Appends BYDAY= followed by the set day codes in Sunday-to-Saturday order, comma
        /// separated. A mask with Monday and Wednesday set gives BYDAY=MO,WE, and a mask with no
        /// day bits appends nothing.
        /// </summary>
        private static void BuildICalExchangeDayOffWeek(byte weekMask, StringBuilder recur)
        {
            string prefix = "BYDAY=";

            if ((weekMask & (byte)eExchangeRecurDays.Sunday) != 0)
            {
                recur.Append(prefix);
                recur.Append("SU");
                prefix = ",";
            }

            if ((weekMask & (byte)eExchangeRecurDays.Monday) != 0)
            {
                recur.Append(prefix);
                recur.Append("MO");
                prefix = ",";
            }

            if ((weekMask & (byte)eExchangeRecurDays.Tuesday) != 0)
            {
                recur.Append(prefix);
                recur.Append("TU");
                prefix = ",";
            }

            if ((weekMask & (byte)eExchangeRecurDays.Wednesday) != 0)
            {
                recur.Append(prefix);
                recur.Append("WE");
                prefix = ",";
            }

            if ((weekMask & (byte)eExchangeRecurDays.Thursday) != 0)
            {
                recur.Append(prefix);
                recur.Append("TH");
                prefix = ",";
            }

            if ((weekMask & (byte)eExchangeRecurDays.Friday) != 0)
            {
                recur.Append(prefix);
                recur.Append("FR");
                prefix = ",";
            }

            if ((weekMask & (byte)eExchangeRecurDays.Saturday) != 0)
            {
                recur.Append(prefix);
                recur.Append("SA");
            }
        }

        private DateTime ConvertExchangeDateTimeToDotNetDateTime(uint exchangeBaseValue)
        {
            // Base date for every Exchange value. The number is added as minutes, so 1440 gives 2
            // January 1601.
            DateTime convertDateTime = new DateTime(1601, 1, 1);
            return convertDateTime.AddMinutes(exchangeBaseValue);
        }

        private string ConvertExchangeDateTimeToICalTime(uint exchangeBaseValue)
        {
            return ICalHelper.GetZTime(ConvertExchangeDateTimeToDotNetDateTime(exchangeBaseValue));
        }
    }
}
