// Stand-in for Independentsoft.Exchange (EWS client): recurrence patterns and ranges of
// appointments and tasks.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Independentsoft.Exchange
{
    /// <summary>Sunday = 0 to Saturday = 6 as System.DayOfWeek, then the grouped days.</summary>
    public enum DayOfWeek { Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Day, Weekday, WeekendDay }
    public enum DayOfWeekIndex { First, Second, Third, Fourth, Last }
    public enum Month { January, February, March, April, May, June, July, August, September, October, November, December }

    [JsonObject(ItemTypeNameHandling = TypeNameHandling.Auto)]
    public abstract class TaskRecurrencePattern
    {
        public int Interval { get; set; } = 1;
    }

    public abstract class RecurrencePattern : TaskRecurrencePattern { }

    public class DailyRecurrencePattern : RecurrencePattern
    {
        public DailyRecurrencePattern() { }
        public DailyRecurrencePattern(int interval) { Interval = interval; }
    }

    public class WeeklyRecurrencePattern : RecurrencePattern
    {
        public WeeklyRecurrencePattern() { }
        public WeeklyRecurrencePattern(int interval, IList<DayOfWeek> days) { Interval = interval; Days = new List<DayOfWeek>(days); }
        public IList<DayOfWeek> Days { get; set; } = new List<DayOfWeek>();
        public DayOfWeek FirstDayOfWeek { get; set; } = DayOfWeek.Sunday;
    }

    public class AbsoluteMonthlyRecurrencePattern : RecurrencePattern
    {
        public AbsoluteMonthlyRecurrencePattern() { }
        public AbsoluteMonthlyRecurrencePattern(int interval, int dayOfMonth) { Interval = interval; DayOfMonth = dayOfMonth; }
        public int DayOfMonth { get; set; } = 1;
    }

    public class RelativeMonthlyRecurrencePattern : RecurrencePattern
    {
        public RelativeMonthlyRecurrencePattern() { }
        public RelativeMonthlyRecurrencePattern(int interval, DayOfWeek dayOfWeek, DayOfWeekIndex dayIndex) { Interval = interval; Days.Add(dayOfWeek); DayIndex = dayIndex; }
        public IList<DayOfWeek> Days { get; set; } = new List<DayOfWeek>();
        public DayOfWeekIndex DayIndex { get; set; }
    }

    public class AbsoluteYearlyRecurrencePattern : RecurrencePattern
    {
        public AbsoluteYearlyRecurrencePattern() { }
        public AbsoluteYearlyRecurrencePattern(int dayOfMonth, Month month) { DayOfMonth = dayOfMonth; Month = month; }
        public int DayOfMonth { get; set; } = 1;
        public Month Month { get; set; }
    }

    public class RelativeYearlyRecurrencePattern : RecurrencePattern
    {
        public RelativeYearlyRecurrencePattern() { }
        public RelativeYearlyRecurrencePattern(DayOfWeek dayOfWeek, DayOfWeekIndex dayIndex, Month month) { Days.Add(dayOfWeek); DayIndex = dayIndex; Month = month; }
        public IList<DayOfWeek> Days { get; set; } = new List<DayOfWeek>();
        public DayOfWeekIndex DayIndex { get; set; }
        public Month Month { get; set; }
    }

    public class DailyRegeneratingPattern : TaskRecurrencePattern { }
    public class WeeklyRegeneratingPattern : TaskRecurrencePattern { }
    public class MonthlyRegeneratingPattern : TaskRecurrencePattern { }
    public class YearlyRegeneratingPattern : TaskRecurrencePattern { }

    [JsonObject(ItemTypeNameHandling = TypeNameHandling.Auto)]
    public abstract class RecurrenceRange
    {
        public DateTime StartDate { get; set; }
    }

    public class NoEndRecurrenceRange : RecurrenceRange
    {
        public NoEndRecurrenceRange() { }
        public NoEndRecurrenceRange(DateTime startDate) { StartDate = startDate; }
    }

    public class EndDateRecurrenceRange : RecurrenceRange
    {
        public EndDateRecurrenceRange() { }
        public EndDateRecurrenceRange(DateTime startDate, DateTime endDate) { StartDate = startDate; EndDate = endDate; }
        public DateTime EndDate { get; set; }
    }

    public class NumberedRecurrenceRange : RecurrenceRange
    {
        public NumberedRecurrenceRange() { }
        public NumberedRecurrenceRange(DateTime startDate, int occurrenceCount) { StartDate = startDate; OccurrenceCount = occurrenceCount; }
        public int OccurrenceCount { get; set; }
    }

    public class Recurrence
    {
        public Recurrence() { }
        public Recurrence(RecurrencePattern pattern, RecurrenceRange range) { Pattern = pattern; Range = range; }
        [JsonProperty(TypeNameHandling = TypeNameHandling.Auto)]
        public RecurrencePattern Pattern { get; set; }
        [JsonProperty(TypeNameHandling = TypeNameHandling.Auto)]
        public RecurrenceRange Range { get; set; }
    }

    public class TaskRecurrence
    {
        public TaskRecurrence() { }
        public TaskRecurrence(TaskRecurrencePattern pattern, RecurrenceRange range) { Pattern = pattern; Range = range; }
        [JsonProperty(TypeNameHandling = TypeNameHandling.Auto)]
        public TaskRecurrencePattern Pattern { get; set; }
        [JsonProperty(TypeNameHandling = TypeNameHandling.Auto)]
        public RecurrenceRange Range { get; set; }
    }
}
