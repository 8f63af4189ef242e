/*
 * Turns iCalendar text into fields of an IRepeatingItem: a task through ParseICalTodo, an event
 * through ParseICalEvent, or an event's recurrence-exception lines through
 * ParseRecurrenceExceptions. ParseICalEvents splits a multi-event calendar into one small calendar
 * per VEVENT. Each entry point splits the text into lines and cuts out the enclosing section with
 * GetSectionList, which also joins folded lines. Parse* helpers then look properties up by line
 * prefix and write straight onto the shared item. Some helpers read item fields that earlier steps
 * set, so the call order inside the entry points matters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using mireza.Common;
using NLog;

namespace mireza.Migration.Core
{
    /// <summary>
    /// One instance serves one item: every Parse* call writes into the item given to the
    /// constructor, and attendees are added rather than replaced, so parsing twice on one instance
    /// mixes both results into that item.
    /// </summary>
    public class ICalParser
    {
        /// <summary>
        /// Taken from user.ImportName and passed as the subject argument of the owner-migration
        /// check in ParseICalEvent.
        /// </summary>
        private readonly string appointmentSubject;

        /// <summary>
        /// Message id handed to log calls and to the appointment date-range filter.
        /// </summary>
        private readonly string emlMsgId;

        private readonly UserConfiguration user;

        /// <summary>
        /// Target that the Parse* helpers write into; ParseRecurrenceExceptions also reads
        /// RecurranceRule back from it.
        /// </summary>
        private readonly IRepeatingItem item;

        private readonly Configuration configuration;

        /// <summary>
        /// Leaves every field null, so only ParseICalEvents works on such an instance; it touches
        /// neither item, user nor configuration.
        /// </summary>
        public ICalParser()
        {
        }

        public ICalParser(Configuration configuration, UserConfiguration user, IRepeatingItem item, string messageId)
        {
            this.configuration = configuration;
            this.user = user;
            this.appointmentSubject = user.ImportName;
            this.emlMsgId = messageId;
            this.item = item;
        }

        private static readonly Logger logger = LogManager.GetLogger(nameof(ICalParser));

        /// <summary>
        /// Returns false when the task has a readable DUE outside configuration's
        /// AppointmentsFromDate to AppointmentsToDate range, otherwise fills the item and returns
        /// true; a task with no readable DUE is never filtered out.
        /// </summary>
        public bool ParseICalTodo(string ics)
        {
            var sics = new List<string>(ics.Split(
                new[] { "\r\n", "\r", "\n" },
                StringSplitOptions.RemoveEmptyEntries));

            // Keeps only the first VTODO block with folded lines joined; when no END:VTODO line is
            // reached the list is empty and every later lookup finds nothing.
            sics = this.GetSectionList(sics, "BEGIN:VTODO", "END:VTODO");

            if (sics == null)
            {
                throw new EndOfStreamException($"Corrupt iCal Header");
            }

            DateTime startDate, completedDate, endDate;

            TimeZoneDetail timeZoneInfo = null;
            // Each date falls back to DateTimeUtility.EpochTime when missing or unreadable, and
            // the checks below treat Epoch as absent and leave that item field untouched. The same
            // timeZoneInfo is passed by ref to all three reads, so whatever ICalHelper stores
            // there for DTSTART is handed on to COMPLETED and DUE.
            startDate = this.GetDateOrEpoch(ics, sics, "DTSTART", ref timeZoneInfo);
            completedDate = this.GetDateOrEpoch(ics, sics, "COMPLETED", ref timeZoneInfo);
            endDate = this.GetDateOrEpoch(ics, sics, "DUE", ref timeZoneInfo);

            if (!endDate.Equals(DateTimeUtility.EpochTime))
            {
                // Both bounds are inclusive: a DUE exactly equal to AppointmentsFromDate or
                // AppointmentsToDate is kept.
                if (endDate < this.configuration.AppointmentsFromDate
                    || endDate > this.configuration.AppointmentsToDate)
                {
                    logger.Debug("Not in date range -> skip Todo Appointment", this.emlMsgId);
                    return false;
                }
            }

            if (!startDate.Equals(DateTimeUtility.EpochTime))
            {
                this.item.StartDate = startDate;
            }

            if (!endDate.Equals(DateTimeUtility.EpochTime))
            {
                this.item.EndDate = endDate;
            }

            if (!completedDate.Equals(DateTimeUtility.EpochTime))
            {
                this.item.CompletedDate = completedDate;
            }

            this.ParseTextContent(sics);
            this.ParseOriganizer(sics);
            this.ParseTitle(sics);
            this.ParseLocation(sics);
            this.ParseSensitivity(sics);
            this.ParseAlarm(sics, "Todo");
            this.ParseStatus(sics);
            this.ParsePercentageComplete(sics);

            return true;
        }

        /// <summary>
        /// Returns one ICalEvent per BEGIN:VEVENT/END:VEVENT pair, each wrapped in its own
        /// VCALENDAR; a calendar without events yields an empty list.
        /// </summary>
        public List<ICalEvent> ParseICalEvents(string ical)
        {
            var sics = new List<string>(ical.Split(
                new[] { "\r\n", "\r", "\n" },
                StringSplitOptions.RemoveEmptyEntries));

            sics = this.GetSectionList(sics, "BEGIN:VCALENDAR", "END:VCALENDAR");

            if (sics == null)
            {
                throw new EndOfStreamException($"Corrupt iCal Header");
            }

            var result = new List<ICalEvent>();

            // The first VTIMEZONE block, already unfolded, is copied once and prepended to every
            // event, so each split-out calendar carries the zone definition its dates may refer
            // to.
            var globalTimeZone = new StringBuilder();
            {
                var tzInformation = GetSectionList(sics, "BEGIN:VTIMEZONE", "END:VTIMEZONE");
                if (tzInformation != null)
                {
                    foreach (string line in tzInformation)
                    {
                        globalTimeZone.AppendWindowsEndOfLine(line);
                    }
                }
            }

            // current stays null until the first BEGIN:VEVENT, so lines before it are copied into
            // no event; nested blocks such as VALARM inside an event are appended because current
            // is set by then.
            StringBuilder current = null;
            foreach (string l in sics)
            {
                if (l.StartsWith("BEGIN:VEVENT"))
                {
                    current = new StringBuilder();
                    current.AppendWindowsEndOfLine(l);
                }
                else if (l.StartsWith("END:VEVENT"))
                {
                    if (current != null)
                    {
                        current.AppendWindowsEndOfLine(l);

                        StringBuilder line = new StringBuilder();
                        line.AppendWindowsEndOfLine("BEGIN:VCALENDAR");
                        if (globalTimeZone.Length > 0)
                        {
                            line.Append(globalTimeZone);
                        }

                        line.Append(current);
                        line.AppendWindowsEndOfLine("END:VCALENDAR");
                        // Example: a calendar with one VTIMEZONE and two VEVENTs yields two
                        // entries, each holding BEGIN:VCALENDAR, the zone lines, that event's
                        // lines and END:VCALENDAR.
                        result.Add(new ICalEvent() { Content = line.ToString() });
                    }
                }
                else if (current != null)
                {
                    current.AppendWindowsEndOfLine(l);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns false for a cancelled event, a start outside the configured range, or, in legacy
        /// mode, an event the owner check rejects; otherwise fills the item and returns true.
        /// Throws EndOfStreamException when DTSTART, or DTEND on a timed event, cannot be read.
        /// </summary>
        public bool ParseICalEvent(string ics)
        {
            var sics = GetICalLineList(ics);

            if (!CanMigrateEvent(sics))
            {
                return false;
            }

            // AllDay has to be known before ParseDates, because ParseEndDate uses it to decide
            // whether a missing DTEND can be estimated.
            ParseAllDay(sics);

            this.ParseDates(ics, sics, false, this.item.AllDay);

            if (!AppointmentFilter.CheckAppointmentDateIsInRange(
                    this.configuration,
                    this.emlMsgId,
                    string.Empty,
                    string.Empty,
                    this.item.StartDate))
            {
                return false;
            }

            // The organizer is parsed before the owner branch below, which reads item.FromAddress.
            ParseCommonId(sics);
            this.ParseOriganizer(sics);

            // In legacy mode the owner check can stop the event outright; otherwise the event
            // always goes on and only IsOwner records the result.
            if (configuration.LegacySyncEventOptions)
            {
                if (!ItemExporterBase.AllowOwnerMigration(this.configuration, this.item.FromAddress, this.user.ObjectRef, this.appointmentSubject, false))
                {
                    return false;
                }
            }
            else
            {
                this.item.IsOwner = ItemExporterBase.IsAppointmentOwner(item.FromAddress, user.ObjectRef);
            }

            ParseSequence(sics);
            this.ParseTextContent(sics);
            this.ParseTitle(sics);
            this.ParseLocation(sics);
            this.ParseBusyState(sics);
            this.ParseSensitivity(sics);
            this.ParseAttendees(sics);
            this.ParseAlarm(sics, "VEVENT");

            return true;
        }

        /// <summary>
        /// Runs the same cancel check and date parsing as ParseICalEvent, but in exception mode and
        /// with no range, owner or field parsing, then returns the rule text that ParseDates
        /// extended; a cancelled event gives null.
        /// </summary>
        public string ParseRecurrenceExceptions(string ics)
        {
            var sics = GetICalLineList(ics);

            if (!CanMigrateEvent(sics))
            {
                return null;
            }

            ParseAllDay(sics);
            this.ParseDates(ics, sics, true, this.item.AllDay);

            return this.item.RecurranceRule;
        }

        /// <summary>
        /// Two paths. A recurring master (RRULE present, not exception mode) stores the GetRRule
        /// block as RecurranceRule and reads DTSTART and DTEND. Every other case reads
        /// RECURRENCE-ID and DTSTART and builds exception lines. Dates are looked up in the VEVENT
        /// lines rather than the whole calendar because VTIMEZONE sub-blocks carry their own
        /// DTSTART lines, which GetLine would hit first.
        /// </summary>
        private void ParseDates(string ics, List<string> sics, bool isRecurranceException, bool isAllDay)
        {
            TimeZoneDetail timeZoneInfo = null;
            // GetRRule runs even in exception mode, so an event with an RRULE but no DTSTART, or
            // no DTEND on a timed event, throws here.
            string rrule = this.GetRRule(sics);
            List<string> vevent = this.GetSectionList(sics, "BEGIN:VEVENT", "END:VEVENT");
            if (vevent == null)
            {
                throw new EndOfStreamException($"Corrupt iCal Header");
            }

            if (!isRecurranceException && !String.IsNullOrEmpty(rrule))
            {
                this.item.RecurranceRule = rrule;

                this.item.StartDate = this.GetDate(ics, vevent, "DTSTART", ref timeZoneInfo);

                if (timeZoneInfo != null)
                {
                    this.item.TzId = timeZoneInfo.OlsonId;
                    this.item.WindowsTzId = timeZoneInfo.WindowsName;
                }

                this.ParseEndDate(ics, isAllDay, vevent, timeZoneInfo);

                return;
            }

            var rruleException = new StringBuilder();
            var exDate = DateTime.MinValue;
            // A RECURRENCE-ID marks this VEVENT as a changed occurrence of a series; exDate keeps
            // its original slot and otherwise stays DateTime.MinValue.
            if (!string.IsNullOrEmpty(this.GetLine(vevent, "RECURRENCE-ID")))
            {
                this.item.IsRecurrenceException = true;

                exDate = this.GetDate(ics, vevent, "RECURRENCE-ID", ref timeZoneInfo);
            }

            // RECURRENCE-ID is read first, so anything it leaves in timeZoneInfo is passed into
            // this DTSTART read.
            this.item.StartDate = this.GetDate(ics, vevent, "DTSTART", ref timeZoneInfo);

            if (timeZoneInfo != null)
            {
                this.item.TzId = timeZoneInfo.OlsonId;
                this.item.WindowsTzId = timeZoneInfo.WindowsName;
            }

            // Both generated lines use UTC in the yyyyMMddTHHmmssZ pattern, where T and Z are
            // written as literal characters.
            rruleException.AppendWindowsEndOfLine(
                string.Format("RECURRENCE-ID:{0}", item.StartDate.ToUniversalTime().ToString("yyyyMMddTHHmmssZ")));

            // Example: an occurrence whose RECURRENCE-ID says 09:00 but whose DTSTART says 10:00
            // gives RECURRENCE-ID with the UTC form of 10:00 plus EXDATE with the UTC form of
            // 09:00. With equal times, or with no RECURRENCE-ID, only the RECURRENCE-ID line is
            // written.
            if (this.item.StartDate != exDate && exDate != DateTime.MinValue)
            {
                rruleException.AppendWindowsEndOfLine(
                    string.Format("EXDATE:{0}", exDate.ToUniversalTime().ToString("yyyyMMddTHHmmssZ")));
            }

            // Outside exception mode the built lines are dropped; in exception mode they are
            // appended to whatever rule text the item already holds, and string concatenation
            // treats a null rule as empty.
            if (isRecurranceException)
            {
                this.item.RecurranceRule += rruleException.ToString();
            }

            this.ParseEndDate(ics, isAllDay, vevent, timeZoneInfo);
        }

        /// <summary>
        /// Relies on GetDate raising EndOfStreamException both when DTEND is absent and when it
        /// cannot be parsed. All-day items then end one day after StartDate, and timed items pass
        /// the exception on.
        /// </summary>
        private void ParseEndDate(string ics, bool isAllDay, List<string> vevent, TimeZoneDetail timeZoneInfo)
        {
            try
            {
                this.item.EndDate = this.GetDate(ics, vevent, "DTEND", ref timeZoneInfo);
            }
            catch (EndOfStreamException)
            {
                // Estimate EndDate by startdate by all day items
                if (isAllDay)
                {
                    this.item.EndDate = this.item.StartDate.AddDays(1);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Splits on CRLF, CR or LF, dropping blank lines, and keeps the first VCALENDAR block with
        /// folded lines joined; the result is empty if END:VCALENDAR is never reached.
        /// </summary>
        private List<string> GetICalLineList(string ics)
        {
            var sics = new List<string>(ics.Split(
                new[] { "\r\n", "\r", "\n" },
                StringSplitOptions.RemoveEmptyEntries));
            sics = this.GetSectionList(sics, "BEGIN:VCALENDAR", "END:VCALENDAR");
            if (sics == null)
            {
                throw new EndOfStreamException($"Corrupt iCal Header");
            }

            return sics;
        }

        private void ParseOriganizer(List<string> sics)
        {
            // Missing ORGANIZER leaves FromAddress as an empty string, never null.
            var originizer = GetLine(sics, "ORGANIZER");
            if (string.IsNullOrEmpty(originizer))
            {
                this.item.FromAddress = string.Empty;
                return;
            }

            // Substring(10) drops "ORGANIZER" and the one separator after it. Splitting on ':'
            // then separates parameters, scheme and address: a line with a CN parameter followed
            // by a mailto value gives three parts, namely the CN part, "mailto" and the address.
            var originizerValueList = originizer.Substring(10).Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            var valueParts = new List<string>();
            string mailPartPrefix = null;
            foreach (string value in originizerValueList)
            {
                // A part ending in an escaped semicolon was cut at a colon inside the same value,
                // so it is held back and joined to the next part with ':'.
                if (value.EndsWith("\\;", StringComparison.OrdinalIgnoreCase))
                {
                    mailPartPrefix = value;
                    continue;
                }

                if (mailPartPrefix != null)
                {
                    valueParts.Add(string.Format("{0}:{1}", mailPartPrefix, value));
                    mailPartPrefix = null;
                    continue;
                }

                valueParts.Add(value);
            }

            foreach (var emailPart in valueParts)
            {
                if (emailPart == null)
                    continue;

                // Parameter parts are skipped; the first remaining part from which
                // ExtractEmailAddress returns a non-empty result becomes FromAddress.
                if (emailPart.StartsWith("CN=", StringComparison.OrdinalIgnoreCase) ||
                    emailPart.StartsWith("DIR;", StringComparison.OrdinalIgnoreCase) ||
                    emailPart.StartsWith("ROLE=", StringComparison.OrdinalIgnoreCase) ||
                    emailPart.StartsWith("X-NUM-GUESTS", StringComparison.OrdinalIgnoreCase))
                    continue;

                var od = StringUtil.ExtractEmailAddress(emailPart);
                if (!string.IsNullOrEmpty(od))
                {
                    this.item.FromAddress = od;
                    return;
                }
            }

            // Simple Try
            {
                // Fallback when no single part yields an address: the whole line is handed to
                // ExtractEmailAddress, and a failure leaves FromAddress empty rather than null.
                var to = StringUtil.ExtractEmailAddress(originizer);
                this.item.FromAddress = string.IsNullOrEmpty(to) ? string.Empty : to;
            }
        }

        /// <summary>
        /// Substring(9) skips "SEQUENCE" and its separator. Every SEQUENCE line in the calendar is
        /// tried and the last one that parses as an int wins; if none parses, Sequence is
        /// unchanged.
        /// </summary>
        private void ParseSequence(List<string> sics)
        {
            var sequenceList = GetLines(sics, "SEQUENCE");
            foreach (var sequence in sequenceList)
            {
                int result;
                if (int.TryParse(sequence.Substring(9), out result))
                {
                    this.item.Sequence = result;
                }
            }
        }

        /// <summary>
        /// Each STATUS line is matched by substring in the order listed and the first hit sets
        /// Status. Later lines override earlier ones, and a line with none of the keywords leaves
        /// Status as it was.
        /// </summary>
        private void ParseStatus(List<string> sics)
        {
            var statusList = GetLines(sics, "STATUS");
            foreach (var status in statusList)
            {
                if (status.Contains("WAITING"))
                {
                    this.item.Status = TaskStatus.WaitingOnOthers;
                }
                else if (status.Contains("DEFERRED"))
                {
                    this.item.Status = TaskStatus.Deferred;
                }
                else if (status.Contains("INPROGRESS"))
                {
                    this.item.Status = TaskStatus.InProgress;
                }
                else if (status.Contains("COMPLETED"))
                {
                    this.item.Status = TaskStatus.Completed;
                }
                else if (status.Contains("NEEDSACTION"))
                {
                    this.item.Status = TaskStatus.NotStarted;
                }
            }
        }

        /// <summary>
        /// Substring(17) skips "PERCENT-COMPLETE" and its separator; double.TryParse uses the
        /// current culture, and the last line that parses wins.
        /// </summary>
        private void ParsePercentageComplete(List<string> sics)
        {
            var statusList = GetLines(sics, "PERCENT-COMPLETE");
            foreach (var status in statusList)
            {
                double result;
                if (double.TryParse(status.Substring(17), out result))
                {
                    this.item.PercentageComplete = result;
                }
            }
        }

        /// <summary>
        /// Every ATTENDEE line with an extractable address is added as To, or as Cc when
        /// ROLE=NON-PARTICIPANT, as the text "address,code". Lines without an address are skipped.
        /// </summary>
        private void ParseAttendees(List<string> sics)
        {
            var attendeeList = this.GetLines(sics, "ATTENDEE");
            foreach (var line in attendeeList)
            {
                string email = StringUtil.ExtractEmailAddress(line);
                if (!string.IsNullOrEmpty(email))
                {
                    // Splitting on both ';' and ':' leaves parameters as name=value pieces. Pieces
                    // without exactly one '=' are ignored, such as the scheme, the address, or a
                    // value containing a second '='.
                    var lineValues = line.Split(new[] { ';', ':' });
                    bool isTo = true;     // Default is TO, not CC
                    // 2 is the code for any PARTSTAT not listed below, for example ACCEPTED, and
                    // for no PARTSTAT at all. NEEDS-ACTION gives 0, TENTATIVE 1 and DELEGATED 3,
                    // and all comparisons are case-sensitive.
                    int attendeeType = 2;
                    foreach (var lineValue in lineValues)
                    {
                        var lineValueParts = lineValue.Split(new[] { '=' });
                        if (lineValueParts.Length == 2)
                        {
                            if (lineValueParts[0].Equals("ROLE")
                                && lineValueParts[1].Equals("NON-PARTICIPANT"))
                            {
                                isTo = false;
                            }
                            else if (lineValueParts[0].Equals("PARTSTAT"))
                            {
                                if (lineValueParts[1].Equals("NEEDS-ACTION"))
                                {
                                    attendeeType = 0;
                                }
                                else if (lineValueParts[1].Equals("TENTATIVE"))
                                {
                                    attendeeType = 1;
                                }
                                else if (lineValueParts[1].Equals("DELEGATED"))
                                {
                                    attendeeType = 3;
                                }
                            }
                        }
                    }

                    if (isTo)
                    {
                        // Example: an ATTENDEE line with ROLE=NON-PARTICIPANT and
                        // PARTSTAT=TENTATIVE goes through AddCc as the address followed by ",1".
                        this.item.AddTo(email + "," + attendeeType.ToString());
                    }
                    else
                    {
                        this.item.AddCc(email + "," + attendeeType.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Only the first STATUS line in the whole calendar is checked; CANCELLED there stops the
        /// migration, and a missing STATUS allows it.
        /// </summary>
        private bool CanMigrateEvent(List<string> sics)
        {
            var statusLine = GetLine(sics, "STATUS");
            if (!string.IsNullOrEmpty(statusLine) && statusLine.Contains("CANCELLED"))
            {
                return false;
            }

            return true;
        }

        private void ParseSensitivity(List<string> sics)
        {
            var line = GetLine(sics, "CLASS");
            // PUBLIC, any other class, or no CLASS line gives Private false.
            this.item.Private = !string.IsNullOrEmpty(line) && (line.Contains("PRIVATE") || line.Contains("CONFIDENTIAL"));
        }

        /// <summary>
        /// INTENDEDSTATUS takes precedence over BUSYSTATUS. Keywords are tested against the whole
        /// line in the order FREE, TENTATIVE, BUSY, OOF, and the first hit wins; no line, or no
        /// keyword, gives None with ShowBusy false.
        /// </summary>
        private void ParseBusyState(List<string> sics)
        {
            var line = this.GetLine(sics, "X-MICROSOFT-CDO-INTENDEDSTATUS");
            if (string.IsNullOrEmpty(line))
            {
                line = this.GetLine(sics, "X-MICROSOFT-CDO-BUSYSTATUS");
            }

            if (!string.IsNullOrEmpty(line))
            {
                if (line.Contains("FREE"))
                {
                    this.item.ShowBusy = false;
                    this.item.FreeBusyType = FreeBusyType.Free;
                }
                else if (line.Contains("TENTATIVE"))
                {
                    this.item.ShowBusy = true;
                    this.item.FreeBusyType = FreeBusyType.Tentative;
                }
                else if (line.Contains("BUSY"))
                {
                    this.item.ShowBusy = true;
                    this.item.FreeBusyType = FreeBusyType.Busy;
                }
                else if (line.Contains("OOF"))
                {
                    this.item.ShowBusy = true;
                    this.item.FreeBusyType = FreeBusyType.OutOfOffice;
                }
                else
                {
                    this.item.FreeBusyType = FreeBusyType.None;
                    this.item.ShowBusy = false;
                }
            }
            else
            {
                this.item.FreeBusyType = FreeBusyType.None;
                this.item.ShowBusy = false;
            }
        }

        private void ParseAllDay(List<string> sics)
        {
            var allDay = this.GetLine(sics, "X-MICROSOFT-CDO-ALLDAYEVENT");
            // Only this extension property is consulted; a date-only DTSTART does not by itself
            // make the item all-day.
            this.item.AllDay = !string.IsNullOrEmpty(allDay) && allDay.Contains("TRUE");
        }

        private void ParseCommonId(List<string> sics)
        {
            var uIdLine = this.GetLine(sics, "UID");
            if (string.IsNullOrEmpty(uIdLine))
            {
                this.item.CommonId = string.Empty;
                return;
            }

            // Substring(4) skips "UID" and its separator. The value, already unfolded by
            // GetSectionList, is rejoined and trimmed, then GetCommonId derives CommonId from it
            // together with configuration.
            var uIdLines = uIdLine.Substring(4).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            var valueParts = new StringBuilder();
            foreach (string lineData in uIdLines)
            {
                valueParts.AppendWindowsEndOfLine(lineData);
            }

            this.item.CommonId = InternalAppointment.GetCommonId(this.configuration, valueParts.ToString().Trim());
        }

        private void ParseLocation(List<string> sics)
        {
            var location = this.GetLine(sics, "LOCATION");
            // Substring(9) drops "LOCATION" and one separator; a missing line gives an empty
            // location.
            this.item.Location = string.IsNullOrEmpty(location) ? string.Empty : CleanString(location.Substring(9));
        }

        private void ParseTitle(List<string> sics)
        {
            var valueLine = ICalHelper.GetICalItemValue(sics, "SUMMARY");
            // A missing or empty SUMMARY gives an empty title; otherwise the value is unescaped
            // with CleanString.
            this.item.Title = string.IsNullOrEmpty(valueLine) ? string.Empty : CleanString(valueLine);
        }

        private void ParseTextContent(List<string> sics)
        {
            var descriptionLine = this.GetLine(sics, "DESCRIPTION");
            if (string.IsNullOrEmpty(descriptionLine))
            {
                this.item.TextContent = string.Empty;
                return;
            }

            // Substring(12) drops "DESCRIPTION" and one separator.
            var lineData = descriptionLine.Substring(12);

            if (PlatformHelper.IsGoogleImport(this.configuration.MigrationPlatformImport))
            {
                // For Google imports this fixed marker is cut out before unescaping.
                lineData = lineData.Replace(@"\;return_to_url=google.com;", string.Empty);
            }

            // Doubly escaped newline sequences become real newlines, and a space after a CRLF is
            // removed, before CleanString handles the remaining escapes.
            this.item.TextContent = CleanString(lineData.Replace(@"\\n", "\n").Replace("\r\n ", "\r\n"));
        }

        /// <summary>
        /// Reverses iCalendar text escapes in this order: a doubled backslash, the \n escape to
        /// CRLF, a backslash before a CRLF, then \, and \;. Example: "Room 1\, Floor 2\nEast"
        /// becomes "Room 1, Floor 2", CRLF, "East".
        /// </summary>
        private static string CleanString(string value)
        {
            return value.Replace(@"\\", "\\").Replace(@"\n", "\r\n").Replace("\\\r\n", "\r\n").Replace(@"\,", ",").Replace(@"\;", ";");
        }

        private void ParseAlarm(List<string> sics, string parentSectionName)
        {
            logger.Debug("Exporting Appointment Alarms", this.emlMsgId);
            if (this.GetSectionList(sics, "BEGIN:" + parentSectionName, "END:" + parentSectionName) == null)
            {
                throw new EndOfStreamException($"Corrupt iCal Header");
            }

            // Only the first VALARM in the lines and its first TRIGGER line are used; no VALARM or
            // no TRIGGER leaves the reminder fields untouched.
            var alarm = this.GetSectionList(sics, "BEGIN:VALARM", "END:VALARM");
            if (alarm != null)
            {
                // Alarm line
                var trigger = GetLine(alarm, "TRIGGER");
                if (string.IsNullOrEmpty(trigger))
                {
                    return;
                }

                logger.Debug("Exporting Appointment Alarms: {0}", trigger, this.emlMsgId);

                // Once a TRIGGER exists the item gets a reminder with a 5-minute default, which is
                // kept whenever the value below cannot be read.
                this.item.Reminder = true;

                this.item.ReminderTime = 5;

                bool isDateValue = false;
                bool isFromStart = true;

                // RELATED=END selects the absolute-date path; VALUE=DURATION only clears
                // isFromStart.
                if (trigger.Contains("RELATED=END"))
                {
                    isDateValue = true;
                }
                else if (trigger.Contains("VALUE=DURATION"))
                {
                    isFromStart = false;
                }

                var dateValueStart = trigger.LastIndexOf(':');
                if (dateValueStart == -1)
                {
                    return;
                }

                // The trigger value is the text after the last colon, so parameters before it are
                // ignored.
                var dateValue = trigger.Substring(dateValueStart + 1);
                if (isDateValue)
                {
                    try
                    {
                        var reminder = DateTime.ParseExact(dateValue, "yyyyMMddTHHmmssZ", CultureInfo.InvariantCulture);
                        this.item.Reminder = true;
                        // isFromStart is always true on this path, so the result is the minutes
                        // from the reminder time to StartDate: a start of 10:00 with a reminder of
                        // 09:45 gives 15.
                        this.item.ReminderTime = (int)(isFromStart ? item.StartDate - reminder : item.EndDate - reminder).TotalMinutes;
                    }
                    catch (Exception ex)
                    {
                        logger.Warn("Failure parsing appointment recurrence", ex.Message);
                    }
                }
                else
                {
                    var timeMins = StringUtil.ExtractTimeMins(dateValue);
                    // int.MaxValue is the failure value from ExtractTimeMins; the 5-minute default
                    // stays in that case.
                    if (timeMins == int.MaxValue)
                    {
                        logger.Warn("Failure parsing alarm {0}", dateValue);
                        return;
                    }

                    // A leading '+' keeps the minutes positive, and anything else, including '-',
                    // negates them: if ExtractTimeMins yields 15 for "-PT15M", ReminderTime
                    // becomes -15.
                    this.item.ReminderTime = dateValue.StartsWith("+") ? timeMins : -timeMins;
                }
            }
        }

        /// <summary>
        /// Never throws for date problems: a missing line or any parse exception yields
        /// DateTimeUtility.EpochTime, which ParseICalTodo treats as absent.
        /// </summary>
        private DateTime GetDateOrEpoch(string ical, List<string> list, string sectionID, ref TimeZoneDetail timeZoneDetail)
        {
            var sectionLine = this.GetLine(list, sectionID);
            if (string.IsNullOrEmpty(sectionLine))
            {
                return DateTimeUtility.EpochTime;
            }

            try
            {
                return ICalHelper.GetDtDateTime(ical, sectionLine, ref timeZoneDetail);
            }
            catch (Exception)
            {
                return DateTimeUtility.EpochTime;
            }
        }

        /// <summary>
        /// A missing line raises EndOfStreamException, the exception type ParseEndDate catches to
        /// estimate an all-day end.
        /// </summary>
        private DateTime GetDate(string ical, List<string> sics, string sectionID, ref TimeZoneDetail timeZoneDetail)
        {
            string line = this.GetLine(sics, sectionID);
            if (string.IsNullOrEmpty(line))
            {
                throw new EndOfStreamException("Section not found");
            }

            var dateTime = GetDate(ical, line, ref timeZoneDetail);

            return dateTime;
        }

        /// <summary>
        /// Any exception from ICalHelper and a DateTime.MinValue result are both turned into
        /// EndOfStreamException, so callers need to catch only that one type.
        /// </summary>
        private static DateTime GetDate(string ical, string line, ref TimeZoneDetail timeZoneDetail)
        {
            DateTime result;
            try
            {
                result = ICalHelper.GetDtDateTime(ical, line, ref timeZoneDetail);
            }
            catch (Exception exc)
            {
                throw new EndOfStreamException($"Section {line} could not be parsed: {exc.Message}");
            }

            if (result == DateTime.MinValue)
            {
                throw new EndOfStreamException($"Section {line} could not be found in ics");
            }

            return result;
        }

        /// <summary>
        /// Returns the first line that starts with the prefix, case-sensitive, or string.Empty,
        /// never null. Because this is a prefix test, a whole-calendar list can return a line from
        /// another block that happens to come first.
        /// </summary>
        private string GetLine(List<string> sics, string sectionId)
        {
            foreach (var line in sics)
            {
                if (line.StartsWith(sectionId))
                {
                    return line;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns every line with the prefix, in order; the list is empty when none match.
        /// </summary>
        private List<string> GetLines(List<string> sics, string sectionId)
        {
            var result = new List<string>();
            foreach (var line in sics)
            {
                if (line.StartsWith(sectionId))
                {
                    result.Add(line);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds one string from the first start-tag line through the first line equal to the end
        /// tag. Folded lines are joined and the others are separated by the line break
        /// AppendWindowsEndOfLine writes. Returns null when the end tag is never reached. Example:
        /// "BEGIN:VTIMEZONE", "TZID:Ab", " cd", "END:VTIMEZONE" gives three lines, the middle one
        /// "TZID:Abcd".
        /// </summary>
        private string GetSectionText(List<string> sics, string sectionIdStartTag, string sectionIdEndTag)
        {
            StringBuilder result = new StringBuilder();
            string line;
            int i;
            bool startedSection = false;
            for (i = 0; i < sics.Count; i++)
            {
                line = sics[i];
                if (line.StartsWith(sectionIdStartTag))
                {
                    result.Append(line);
                    startedSection = true;
                }
                else if (startedSection)
                {
                    if (!line.StartsWith(" "))
                    {
                        result.AppendWindowsEndOfLine();
                        result.Append(line);
                    }
                    else
                    {
                        // Indicates continued line portion, skip the space
                        result.Append(line, 1, line.Length - 1);
                    }

                    if (line.Equals(sectionIdEndTag))
                    {
                        return result.ToString();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the lines from the first start-tag line through the first line equal to the end
        /// tag, with folded lines joined; it returns an empty list, not null, when the end tag is
        /// never reached. Lines before the start tag are ignored, including continuation lines.
        /// </summary>
        private List<string> GetSectionList(List<string> sics, string sectionIdStartTag, string sectionIdEndTag)
        {
            List<string> result = new List<string>();
            string line;
            int i;
            bool startedSection = false;
            for (i = 0; i < sics.Count; i++)
            {
                line = sics[i];
                if (line.StartsWith(sectionIdStartTag))
                {
                    result.Add(line);
                    startedSection = true;
                }
                else if (startedSection)
                {
                    if (line.StartsWith(" "))
                    {
                        // Handle line continuation
                        var lastLine = result[result.Count - 1];
                        // The leading space is the fold marker and is dropped: "DESCRIPTION:ab"
                        // followed by " cd" becomes "DESCRIPTION:abcd".
                        lastLine += line.Substring(1);
                        result[result.Count - 1] = lastLine;
                    }
                    else
                    {
                        result.Add(line);
                    }

                    // The end tag must match the whole line, while the start tag only needs to
                    // match as a prefix.
                    if (line.Equals(sectionIdEndTag))
                    {
                        return result;
                    }
                }
            }

            return new List<string>();
        }

        /// <summary>
        /// Returns null when the first VEVENT has no RRULE. Otherwise returns a block of the
        /// VTIMEZONE text, DTSTART, DTEND, RRULE and EXDATE lines, each ended with a line break,
        /// which ParseDates stores as the item's rule.
        /// </summary>
        private string GetRRule(List<string> sics)
        {
            logger.Debug("Exporting Appointment Recurrence", this.emlMsgId);
            StringBuilder result = new StringBuilder();
            var sectionList = this.GetSectionList(sics, "BEGIN:VEVENT", "END:VEVENT");
            if (sectionList == null)
            {
                throw new EndOfStreamException($"Corrupt iCal Header");
            }

            var rruleLine = GetLine(sectionList, "RRULE");
            if (!string.IsNullOrEmpty(rruleLine))
            {
                // The zone is taken from the whole calendar because VTIMEZONE sits outside the
                // VEVENT.
                var timezone = GetSectionText(sics, "BEGIN:VTIMEZONE", "END:VTIMEZONE");

                // Timezone should exist if GMT is not used
                var tzLine = GetLine(sectionList, "DTSTART");
                var endDateLine = GetLine(sectionList, "DTEND");

                if (!string.IsNullOrEmpty(timezone))
                {
                    result.AppendWindowsEndOfLine(timezone);
                }

                if (string.IsNullOrEmpty(tzLine))
                {
                    throw new EndOfStreamException($"DTSTART Line not found");
                }
                else
                {
                    result.AppendWindowsEndOfLine(tzLine);
                }

                if (string.IsNullOrEmpty(endDateLine))
                {
                    // An all-day event without DTEND gets a DTEND one day after its start, written
                    // as yyyyMMdd with no time part; a timed event without DTEND throws.
                    var allDayLine = GetLine(sectionList, "X-MICROSOFT-CDO-ALLDAYEVENT");
                    if (!string.IsNullOrEmpty(allDayLine) && allDayLine.Contains("TRUE"))
                    {
                        TimeZoneDetail dateInfo = null;
                        var dtstartDate = GetDate((string)null, tzLine, ref dateInfo);
                        // Like the other lines, this is appended with a line break, so the
                        // RRULE line that follows starts on its own line.
                        result.AppendWindowsEndOfLine($"DTEND:{dtstartDate.AddDays(1):yyyyMMdd}");
                    }
                    else
                    {
                        throw new EndOfStreamException($"DTEND Line not found");
                    }
                }
                else
                {
                    result.AppendWindowsEndOfLine(endDateLine);
                }

                result.AppendWindowsEndOfLine(rruleLine);

                // EXDATE lines are collected from the whole calendar list rather than only the
                // VEVENT, all of them and in their original order.
                var exDateLines = this.GetLines(sics, "EXDATE");
                if (exDateLines != null && exDateLines.Count > 0)
                {
                    foreach (var exdate in exDateLines)
                    {
                        result.AppendWindowsEndOfLine(exdate);
                    }
                }

                return result.ToString();
            }
            else
            {
                return null;
            }
        }
    }
}
