// Stand-in for DDay.iCal: reads and writes iCalendar text (RFC 5545).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace DDay.iCal.Serialization
{
    /// <summary>Options of a serializer; the stand-in has none.</summary>
    public class SerializationContext
    {
    }
}

namespace DDay.iCal.Serialization.iCalendar
{
    using DDay.iCal;

    /// <summary>Writes a calendar as iCalendar text with CRLF line ends and folded long lines.</summary>
    public class iCalendarSerializer
    {
        private readonly SerializationContext _context;

        public iCalendarSerializer() : this(new SerializationContext())
        {
        }

        public iCalendarSerializer(SerializationContext context)
        {
            _context = context;
        }

        public string SerializeToString(DDay.iCal.iCalendar calendar)
        {
            if (calendar == null) throw new ArgumentNullException(nameof(calendar));
            var w = new Writer();
            w.Line("BEGIN:VCALENDAR");
            w.Line("VERSION:2.0");
            if (calendar.Properties.Get("PRODID") == null) w.Line("PRODID:-//DDay.iCal stand-in//EN");
            foreach (var p in calendar.Properties) w.Line(p.Name + ":" + Escape(p.Value));

            foreach (var tz in calendar.TimeZones)
            {
                w.Line("BEGIN:VTIMEZONE");
                w.Line("TZID:" + tz.TZID);
                if (!string.IsNullOrEmpty(tz.Location)) w.Line("X-LIC-LOCATION:" + Escape(tz.Location));
                foreach (var o in tz.TimeZoneInfos)
                {
                    var name = o.IsDaylight ? "DAYLIGHT" : "STANDARD";
                    w.Line("BEGIN:" + name);
                    w.Line("DTSTART:" + o.Start.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture));
                    if (o.OffsetFrom != null) w.Line("TZOFFSETFROM:" + o.OffsetFrom);
                    if (o.OffsetTo != null) w.Line("TZOFFSETTO:" + o.OffsetTo);
                    if (!string.IsNullOrEmpty(o.RecurrenceRule)) w.Line("RRULE:" + o.RecurrenceRule);
                    if (!string.IsNullOrEmpty(o.TimeZoneName)) w.Line("TZNAME:" + Escape(o.TimeZoneName));
                    w.Line("END:" + name);
                }
                w.Line("END:VTIMEZONE");
            }

            foreach (var e in calendar.Events)
            {
                w.Line("BEGIN:VEVENT");
                WriteCommon(w, e);
                WriteDate(w, "DTSTART", e.Start, e.IsAllDay);
                WriteDate(w, "DTEND", e.End, e.IsAllDay);
                w.Line("TRANSP:" + (e.Transparency == TransparencyType.Transparent ? "TRANSPARENT" : "OPAQUE"));
                w.Line("STATUS:" + e.Status.ToString().ToUpperInvariant());
                if (e.Organizer != null)
                {
                    w.Line("ORGANIZER" + Param("CN", e.Organizer.CommonName) + ":" + MailTo(e.Organizer.Value));
                }
                foreach (var a in e.Attendees ?? new List<IAttendee>())
                {
                    w.Line("ATTENDEE" + Param("CN", a.CommonName) + Param("ROLE", a.Role) + ":" + MailTo(a.Value));
                }
                var resources = (e.Resources ?? new List<string>()).Where(r => !string.IsNullOrEmpty(r)).ToList();
                if (resources.Count > 0) w.Line("RESOURCES:" + string.Join(",", resources.Select(Escape)));
                WriteAttachments(w, e.Attachments);
                foreach (var alarm in e.Alarms)
                {
                    w.Line("BEGIN:VALARM");
                    w.Line("ACTION:" + alarm.Action.ToString().ToUpperInvariant());
                    if (alarm.Trigger != null) w.Line("TRIGGER:" + (alarm.Trigger.Duration < TimeSpan.Zero ? "-" : string.Empty) + Duration(alarm.Trigger.Duration));
                    if (alarm.Action == AlarmAction.Display || alarm.Action == AlarmAction.Email) w.Line("DESCRIPTION:" + Escape(e.Summary ?? "Reminder"));
                    w.Line("END:VALARM");
                }
                w.Line("END:VEVENT");
            }

            foreach (var t in calendar.Todos)
            {
                w.Line("BEGIN:VTODO");
                WriteCommon(w, t);
                WriteDate(w, "DTSTART", t.Start, false);
                WriteDate(w, "DUE", t.Due, false);
                WriteDate(w, "COMPLETED", t.Completed, false);
                w.Line("STATUS:" + (t.Status == TodoStatus.NeedsAction ? "NEEDS-ACTION" : t.Status == TodoStatus.InProcess ? "IN-PROCESS" : t.Status.ToString().ToUpperInvariant()));
                if (!string.IsNullOrEmpty(t.GeographicLocation?.Value) && t.GeographicLocation.Value.Contains(";")) w.Line("GEO:" + t.GeographicLocation.Value);
                WriteAttachments(w, t.Attachments);
                w.Line("END:VTODO");
            }

            w.Line("END:VCALENDAR");
            return w.ToString();
        }

        private static void WriteCommon(Writer w, RecurringComponent c)
        {
            if (!string.IsNullOrEmpty(c.UID)) w.Line("UID:" + Escape(c.UID));
            w.Line("DTSTAMP:" + DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture));
            if (!string.IsNullOrEmpty(c.Summary)) w.Line("SUMMARY:" + Escape(c.Summary));
            if (!string.IsNullOrEmpty(c.Description)) w.Line("DESCRIPTION:" + Escape(c.Description));
            if (!string.IsNullOrEmpty(c.Location)) w.Line("LOCATION:" + Escape(c.Location));
            if (!string.IsNullOrEmpty(c.Class)) w.Line("CLASS:" + c.Class);
            w.Line("SEQUENCE:" + c.Sequence.ToString(CultureInfo.InvariantCulture));
            if (c.Priority > 0) w.Line("PRIORITY:" + c.Priority.ToString(CultureInfo.InvariantCulture));
            WriteDate(w, "CREATED", c.Created, false);
            foreach (var r in c.RecurrenceRules ?? new List<IRecurrencePattern>())
            {
                if (!string.IsNullOrEmpty(r?.Value)) w.Line("RRULE:" + r.Value);
            }
        }

        private static void WriteAttachments(Writer w, IList<IAttachment> attachments)
        {
            foreach (var a in attachments ?? new List<IAttachment>())
            {
                if (a?.Data == null) continue;
                var extra = string.Concat(a.Parameters.Select(p => Param(p.Name, p.Value)));
                w.Line("ATTACH;ENCODING=BASE64;VALUE=BINARY" + extra + ":" + Convert.ToBase64String(a.Data));
            }
        }

        private static void WriteDate(Writer w, string name, iCalDateTime value, bool dateOnly)
        {
            if (value == null) return;
            if (dateOnly)
            {
                w.Line(name + ";VALUE=DATE:" + value.Value.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
            }
            else if (value.IsUniversalTime)
            {
                w.Line(name + ":" + value.Value.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture));
            }
            else
            {
                w.Line(name + (value.TZID != null ? ";TZID=" + value.TZID : "") + ":" + value.Value.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture));
            }
        }

        private static string Param(string name, string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            var needsQuotes = value.IndexOfAny(new[] { ':', ';', ',' }) >= 0;
            return ";" + name + "=" + (needsQuotes ? "\"" + value.Replace("\"", "'") + "\"" : value);
        }

        private static string MailTo(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            return value.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase) ? value : "mailto:" + value;
        }

        private static string Duration(TimeSpan span)
        {
            span = span.Duration();
            var sb = new StringBuilder("P");
            if (span.Days > 0) sb.Append(span.Days).Append('D');
            sb.Append('T').Append(span.Hours).Append('H').Append(span.Minutes).Append('M').Append(span.Seconds).Append('S');
            return sb.ToString();
        }

        internal static string Escape(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            return value.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");
        }

        private sealed class Writer
        {
            private readonly StringBuilder _sb = new StringBuilder();

            public void Line(string line)
            {
                // Lines longer than 75 octets are folded: CRLF followed by one space.
                var bytes = Encoding.UTF8.GetBytes(line);
                if (bytes.Length <= 75)
                {
                    _sb.Append(line).Append("\r\n");
                    return;
                }
                int start = 0, width = 75;
                while (start < line.Length)
                {
                    int len = Math.Min(width, line.Length - start);
                    while (len > 1 && Encoding.UTF8.GetByteCount(line.Substring(start, len)) > width) len--;
                    if (start > 0) _sb.Append(' ');
                    _sb.Append(line, start, len).Append("\r\n");
                    start += len;
                    width = 74;
                }
            }

            public override string ToString() => _sb.ToString();
        }
    }

    /// <summary>Reads iCalendar text into calendars.</summary>
    internal static class iCalendarParser
    {
        private sealed class Property
        {
            public string Name;
            public CalendarParameterList Parameters = new CalendarParameterList();
            public string Value;
        }

        public static IList<IICalendar> Parse(string text)
        {
            var result = new List<IICalendar>();
            var lines = Unfold(text ?? string.Empty);
            DDay.iCal.iCalendar calendar = null;
            RecurringComponent component = null;
            iCalTimeZone zone = null;
            iCalTimeZoneInfo observance = null;
            Alarm alarm = null;
            var stack = new Stack<string>();

            foreach (var raw in lines)
            {
                var p = ParseLine(raw);
                if (p == null) continue;
                if (p.Name == "BEGIN")
                {
                    var kind = p.Value.Trim().ToUpperInvariant();
                    stack.Push(kind);
                    switch (kind)
                    {
                        case "VCALENDAR": calendar = new DDay.iCal.iCalendar(); break;
                        case "VEVENT": component = new Event(); break;
                        case "VTODO": component = new Todo(); break;
                        case "VTIMEZONE": zone = new iCalTimeZone(); break;
                        case "STANDARD": case "DAYLIGHT": observance = new iCalTimeZoneInfo { IsDaylight = kind == "DAYLIGHT" }; break;
                        case "VALARM": alarm = new Alarm(); break;
                    }
                    continue;
                }

                if (p.Name == "END")
                {
                    var kind = stack.Count > 0 ? stack.Pop() : p.Value.Trim().ToUpperInvariant();
                    switch (kind)
                    {
                        case "VCALENDAR": if (calendar != null) result.Add(calendar); calendar = null; break;
                        case "VEVENT": if (calendar != null && component is Event e) calendar.Events.Add(e); component = null; break;
                        case "VTODO": if (calendar != null && component is Todo t) calendar.Todos.Add(t); component = null; break;
                        case "VTIMEZONE": if (calendar != null && zone != null) calendar.TimeZones.Add(zone); zone = null; break;
                        case "STANDARD": case "DAYLIGHT": if (zone != null && observance != null) zone.TimeZoneInfos.Add(observance); observance = null; break;
                        case "VALARM": if (component is Event ev && alarm != null) ev.Alarms.Add(alarm); alarm = null; break;
                    }
                    continue;
                }

                var current = stack.Count > 0 ? stack.Peek() : null;
                if (current == "STANDARD" || current == "DAYLIGHT") ApplyObservance(observance, p);
                else if (current == "VTIMEZONE") ApplyZone(zone, p);
                else if (current == "VALARM") ApplyAlarm(alarm, p);
                else if (current == "VEVENT" || current == "VTODO") ApplyComponent(component, p);
                else if (current == "VCALENDAR" && calendar != null && p.Name != "VERSION") calendar.Properties.Add(p.Name, Unescape(p.Value));
            }

            return result;
        }

        private static void ApplyObservance(iCalTimeZoneInfo o, Property p)
        {
            if (o == null) return;
            switch (p.Name)
            {
                case "DTSTART": o.Start = ParseDate(p.Value).Value; break;
                case "TZOFFSETFROM": o.OffsetFrom = UTCOffset.Parse(p.Value); break;
                case "TZOFFSETTO": o.OffsetTo = UTCOffset.Parse(p.Value); break;
                case "RRULE": o.RecurrenceRule = p.Value; break;
                case "TZNAME": o.TimeZoneName = Unescape(p.Value); break;
            }
        }

        private static void ApplyZone(iCalTimeZone z, Property p)
        {
            if (z == null) return;
            if (p.Name == "TZID") z.TZID = p.Value.Trim();
            else if (p.Name == "X-LIC-LOCATION") z.Location = Unescape(p.Value);
        }

        private static void ApplyAlarm(Alarm a, Property p)
        {
            if (a == null) return;
            if (p.Name == "ACTION" && Enum.TryParse(p.Value.Trim(), true, out AlarmAction action)) a.Action = action;
        }

        private static void ApplyComponent(RecurringComponent c, Property p)
        {
            if (c == null) return;
            switch (p.Name)
            {
                case "UID": c.UID = Unescape(p.Value); break;
                case "SUMMARY": c.Summary = Unescape(p.Value); break;
                case "DESCRIPTION": c.Description = Unescape(p.Value); break;
                case "LOCATION": c.Location = Unescape(p.Value); break;
                case "CLASS": c.Class = p.Value; break;
                case "SEQUENCE": int.TryParse(p.Value, out var seq); c.Sequence = seq; break;
                case "PRIORITY": int.TryParse(p.Value, out var prio); c.Priority = prio; break;
                case "RRULE": c.RecurrenceRules.Add(new RecurrencePattern(p.Value)); break;
                case "DTSTART": c.Start = ToDateTime(p); break;
                case "CREATED": c.Created = ToDateTime(p); break;
                case "DTEND": if (c is Event e) e.End = ToDateTime(p); break;
                case "DUE": if (c is Todo due) due.Due = ToDateTime(p); break;
                case "COMPLETED": if (c is Todo t) t.Completed = ToDateTime(p); break;
                case "ATTACH":
                    var att = new Attachment { AssociatedObject = c };
                    att.Parameters.AddRange(p.Parameters);
                    var encoding = p.Parameters.Get("ENCODING");
                    att.Data = string.Equals(encoding, "BASE64", StringComparison.OrdinalIgnoreCase)
                        ? Convert.FromBase64String(p.Value.Trim())
                        : Encoding.UTF8.GetBytes(p.Value);
                    c.Attachments.Add(att);
                    break;
                default: c.Properties.Add(p.Name, p.Value); break;
            }
        }

        private static iCalDateTime ToDateTime(Property p)
        {
            var value = p.Value.Trim();
            var parsed = ParseDate(value);
            if (!parsed.HasValue) return null;
            var result = new iCalDateTime(parsed.Value, p.Parameters.Get("TZID"));
            result.IsUniversalTime = value.EndsWith("Z", StringComparison.OrdinalIgnoreCase);
            result.HasTime = value.Contains("T");
            return result;
        }

        private static DateTime? ParseDate(string value)
        {
            value = (value ?? string.Empty).Trim();
            var formats = new[] { "yyyyMMdd'T'HHmmss'Z'", "yyyyMMdd'T'HHmmss", "yyyyMMdd" };
            if (DateTime.TryParseExact(value, formats, CultureInfo.InvariantCulture,
                    value.EndsWith("Z", StringComparison.OrdinalIgnoreCase) ? DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal : DateTimeStyles.None,
                    out var result))
            {
                return result;
            }
            return null;
        }

        private static List<string> Unfold(string text)
        {
            var result = new List<string>();
            foreach (var line in text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
            {
                if ((line.StartsWith(" ") || line.StartsWith("\t")) && result.Count > 0)
                {
                    result[result.Count - 1] += line.Substring(1);
                }
                else if (line.Length > 0)
                {
                    result.Add(line);
                }
            }
            return result;
        }

        private static Property ParseLine(string line)
        {
            // name *(";" param) ":" value; a colon inside a quoted parameter value does not end the name part.
            bool quoted = false;
            int colon = -1;
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] == '"') quoted = !quoted;
                else if (line[i] == ':' && !quoted) { colon = i; break; }
            }
            if (colon < 0) return null;

            var head = line.Substring(0, colon);
            var property = new Property { Value = line.Substring(colon + 1) };
            var parts = SplitParams(head);
            property.Name = parts[0].Trim().ToUpperInvariant();
            foreach (var part in parts.Skip(1))
            {
                var eq = part.IndexOf('=');
                if (eq <= 0) continue;
                property.Parameters.Add(part.Substring(0, eq).Trim().ToUpperInvariant(), part.Substring(eq + 1).Trim('"'));
            }
            return property;
        }

        private static List<string> SplitParams(string head)
        {
            var parts = new List<string>();
            var sb = new StringBuilder();
            bool quoted = false;
            foreach (var ch in head)
            {
                if (ch == '"') quoted = !quoted;
                if (ch == ';' && !quoted) { parts.Add(sb.ToString()); sb.Clear(); }
                else sb.Append(ch);
            }
            parts.Add(sb.ToString());
            return parts;
        }

        private static string Unescape(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            var sb = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '\\' && i + 1 < value.Length)
                {
                    var next = value[++i];
                    sb.Append(next == 'n' || next == 'N' ? '\n' : next);
                }
                else sb.Append(value[i]);
            }
            return sb.ToString();
        }
    }
}
