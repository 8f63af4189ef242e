// Stand-in for DDay.iCal (iCalendar object model, parser and serializer), which no registry
// serves. Written from its callers (062 ICalProcessor, 001 TimeZoneUtil): builds events and tasks
// and writes them as iCalendar text (RFC 5545), and reads iCalendar text back (components,
// properties with parameters, base64 attachments, VTIMEZONE observances).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DDay.iCal
{
    public enum AlarmAction { Audio, Display, Email, Procedure }

    public enum TodoStatus { NeedsAction, Completed, InProcess, Cancelled }

    public enum EventStatus { Tentative, Confirmed, Cancelled }

    public enum TransparencyType { Opaque, Transparent }

    /// <summary>A parameter of a property, such as X-FILENAME=report.pdf.</summary>
    public class CalendarParameter
    {
        public CalendarParameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public string Value { get; set; }
    }

    /// <summary>The parameters of a property, in the order given.</summary>
    public class CalendarParameterList : List<CalendarParameter>
    {
        public void Add(string name, string value)
        {
            Add(new CalendarParameter(name, value));
        }

        public string Get(string name)
        {
            return this.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))?.Value;
        }
    }

    public interface ICalendarObject
    {
    }

    public interface IAttachment
    {
        ICalendarObject AssociatedObject { get; set; }

        byte[] Data { get; set; }

        Encoding ValueEncoding { get; set; }

        CalendarParameterList Parameters { get; }
    }

    public class Attachment : IAttachment
    {
        public ICalendarObject AssociatedObject { get; set; }

        public byte[] Data { get; set; }

        public Encoding ValueEncoding { get; set; } = Encoding.UTF8;

        public CalendarParameterList Parameters { get; } = new CalendarParameterList();
    }

    public interface IAttendee
    {
        string Value { get; }

        string CommonName { get; set; }

        string Role { get; set; }
    }

    public class Attendee : IAttendee
    {
        public Attendee(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public string CommonName { get; set; }

        public string Role { get; set; }
    }

    public interface IOrganizer
    {
        string Value { get; }

        string CommonName { get; set; }
    }

    public class Organizer : IOrganizer
    {
        public Organizer(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public string CommonName { get; set; }
    }

    public interface IRecurrencePattern
    {
        string Value { get; }
    }

    /// <summary>A recurrence rule, kept as its RRULE text (FREQ=...;...).</summary>
    public class RecurrencePattern : IRecurrencePattern
    {
        public RecurrencePattern(string value)
        {
            var text = value ?? string.Empty;
            if (text.StartsWith("RRULE:", StringComparison.OrdinalIgnoreCase)) text = text.Substring(6);
            Value = text.Trim();
        }

        public string Value { get; }

        public override string ToString() => Value;
    }

    /// <summary>A GEO value: latitude;longitude, or the text it was given when it is not one.</summary>
    public class GeographicLocation
    {
        public GeographicLocation(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    /// <summary>When an alarm fires: an offset from the start of its event.</summary>
    public class Trigger
    {
        public Trigger(TimeSpan duration)
        {
            Duration = duration;
        }

        public TimeSpan Duration { get; }
    }

    public class Alarm
    {
        public Trigger Trigger { get; set; }

        public AlarmAction Action { get; set; }
    }

    /// <summary>Properties that events and tasks share.</summary>
    public abstract class RecurringComponent : IRecurringComponent
    {
        public string UID { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public string Class { get; set; }
        public int Sequence { get; set; }
        public int Priority { get; set; }
        public iCalDateTime Start { get; set; }
        public iCalDateTime Created { get; set; }
        public IList<IRecurrencePattern> RecurrenceRules { get; set; } = new List<IRecurrencePattern>();
        public IList<IAttachment> Attachments { get; set; } = new List<IAttachment>();
        public CalendarParameterList Properties { get; } = new CalendarParameterList();
    }

    public interface IRecurringComponent : ICalendarObject
    {
        string UID { get; set; }

        IList<IAttachment> Attachments { get; set; }
    }

    public class Event : RecurringComponent
    {
        public bool IsAllDay { get; set; }
        public iCalDateTime End { get; set; }
        public TransparencyType Transparency { get; set; }
        public IOrganizer Organizer { get; set; }
        public IList<IAttendee> Attendees { get; set; } = new List<IAttendee>();
        public IList<string> Resources { get; set; } = new List<string>();
        public EventStatus Status { get; set; }
        public IList<Alarm> Alarms { get; } = new List<Alarm>();
    }

    public class Todo : RecurringComponent
    {
        public TodoStatus Status { get; set; }
        public GeographicLocation GeographicLocation { get; set; }
        public iCalDateTime Due { get; set; }
        public iCalDateTime Completed { get; set; }
    }

    public interface IICalendar : ICalendarObject
    {
        IList<Event> Events { get; }

        IList<Todo> Todos { get; }

        IList<iCalTimeZone> TimeZones { get; }
    }

    public class iCalendar : IICalendar
    {
        public IList<Event> Events { get; } = new List<Event>();

        public IList<Todo> Todos { get; } = new List<Todo>();

        public IList<iCalTimeZone> TimeZones { get; } = new List<iCalTimeZone>();

        public CalendarParameterList Properties { get; } = new CalendarParameterList();

        public void AddProperty(string name, string value)
        {
            Properties.Add(name, value);
        }

        public static IList<IICalendar> LoadFromStream(System.IO.Stream stream)
        {
            return LoadFromStream(stream, Encoding.UTF8);
        }

        public static IList<IICalendar> LoadFromStream(System.IO.Stream stream, Encoding encoding)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            using (var reader = new System.IO.StreamReader(stream, encoding ?? Encoding.UTF8))
            {
                return Serialization.iCalendar.iCalendarParser.Parse(reader.ReadToEnd());
            }
        }
    }
}
