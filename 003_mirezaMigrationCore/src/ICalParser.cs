/*
 * Reads iCalendar text and writes task or appointment data onto the IRepeatingItem given to the
 * constructor, returning false when an item should be skipped. Every public parse method splits
 * the text on ApplicationConstants.BasLineBreak. GetSubListFromList then cuts out one BEGIN/END
 * block and unfolds lines that start with a space. Each Set* helper picks its property line from
 * that list by prefix and assigns item fields. ParseICalEvent must run SetAllday before
 * SetItemProperties, and SetItemProperties before the range check and SetReminder, because those
 * later steps read AllDay and StartDate. ParseICalEvents only splits a calendar into one calendar
 * per event and touches no instance field.
 */
using mireza.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using NLog;

namespace mireza.Migration.Core
{
    /// <summary>
    /// One instance is bound to a single item and message, so the parse methods fill that item
    /// rather than returning a new object.
    /// </summary>
    public class ICalParser
    {
        private readonly string _importName;
        private readonly string _messageId;
        /// <summary>
        /// Supplies ImportName, copied once in the constructor, and ObjectRef, used in the owner
        /// checks of ParseICalEvent.
        /// </summary>
        private readonly UserConfiguration _user;
        /// <summary>
        /// Every Set* method writes into this object; it is the real output of ParseICalTodo,
        /// ParseICalEvent and ParseRecurrenceExceptions.
        /// </summary>
        private readonly IRepeatingItem _item;
        /// <summary>
        /// Provides the date window for tasks, the range filter and the legacy owner rule for
        /// events, and the input to InternalAppointment.GetCommonId.
        /// </summary>
        private readonly Configuration _configuration;

        /// <summary>
        /// Leaves every field null, so only ParseICalEvents, which reads no instance field, can be
        /// used on an object built this way.
        /// </summary>
        public ICalParser()
        {
        }

        /// <summary>
        /// The user object must not be null, because its ImportName is read here at construction
        /// time.
        /// </summary>
        public ICalParser(Configuration configuration, UserConfiguration user, IRepeatingItem item, string messageId)
        {
            _configuration = configuration;
            _user = user;
            _importName = user.ImportName;
            _messageId = messageId;
            _item = item;
        }

        /// <summary>
        /// Static and shared by every instance; it is named with
        /// ApplicationConstants.ExportUserState rather than after this class.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger(ApplicationConstants.ExportUserState);

        /// <summary>
        /// Fills the item from a VTODO block. It returns false only when an end date exists and
        /// lies outside the configured window. It throws InvalidContentException when no complete
        /// VTODO block is found.
        /// </summary>
        public bool ParseICalTodo(string ics)
        {
            // RemoveEmptyEntries drops blank lines, so later prefix searches never see empty
            // strings.
            var icsLines = new List<string>(ics.Split(new[] { ApplicationConstants.BasLineBreak },
                StringSplitOptions.RemoveEmptyEntries));

            // Narrows the list to the first VTODO block with folded lines joined; it is null when
            // BEGIN:VTODO or END:VTODO is missing.
            icsLines = GetSubListFromList(icsLines, "BEGIN:VTODO",
                "END:VTODO");

            if (icsLines == null)
            {
                // everything in ics is invalid
                throw new InvalidContentException("VTodo not found in ics");
            }

            // The same zone variable is passed by ref to all three parses, so whatever
            // ICalHelper.GetDtDateTime stores in it is visible to the later calls.
            DateTime end, completed, start;
            TimeZoneDetail zone = null;
            // ParseDateTimeItem is lenient: a missing or unparseable value comes back as
            // DateTimeUtility.EpochTime instead of throwing.
            start = ParseDateTimeItem(ics, icsLines, ApplicationConstants.VctDtStartIcal,
                ref zone);
            completed = ParseDateTimeItem(ics, icsLines, ApplicationConstants.VctCompletedIcal,
                ref zone);
            end = ParseDateTimeItem(ics, icsLines, ApplicationConstants.VctDtEndIcal,
                ref zone);

            // EpochTime marks an absent date, so a task with no end date is never filtered out by
            // the window.
            if (!end.Equals(DateTimeUtility.EpochTime))
            {
                // The bounds are inclusive. An end exactly equal to AppointmentsFromDate or
                // AppointmentsToDate passes; an end before the from date returns false before any
                // item field is written.
                if (end < _configuration.AppointmentsFromDate || end > _configuration.AppointmentsToDate)
                {
                    Logger.Debug($"Skipping {_messageId} as it is outside daterange");
                    return false;
                }
            }

            // Because EpochTime serves as the "absent" marker, a real value equal to it is also
            // left unassigned, keeping whatever the item already held.
            if (!start.Equals(DateTimeUtility.EpochTime))
            {
                _item.StartDate = start;
            }

            if (!end.Equals(DateTimeUtility.EpochTime))
            {
                _item.EndDate = end;
            }

            if (!completed.Equals(DateTimeUtility.EpochTime))
            {
                _item.CompletedDate = completed;
            }

            // These setters search only the VTODO lines. Properties that appear only outside the
            // VTODO block, such as in a VTIMEZONE, are not seen.
            SetTextContent(icsLines);
            SetOwnerFromIcs(icsLines);
            SetTitle(icsLines);
            SetLocation(icsLines);
            SetPrivate(icsLines);
            // SetReminder checks again that the VTODO block exists and throws if it does not; the
            // block was already found above, so that check passes here.
            SetReminder(icsLines, "VTODO");
            SetTaskStatus(icsLines);
            SetPercentageCompleted(icsLines);

            return true;
        }

        /// <summary>
        /// Returns one standalone calendar per VEVENT, each carrying the shared VTIMEZONE lines. An
        /// input with no events gives an empty list; an input without BEGIN/END:VCALENDAR throws.
        /// </summary>
        public List<ICalEvent> ParseICalEvents(string ical)
        {
            var icsLines = new List<string>(ical.Split(new[] { ApplicationConstants.BasLineBreak },
                StringSplitOptions.RemoveEmptyEntries));

            // The lines kept here are already unfolded, so each event's Content holds joined lines
            // rather than the original folded ones.
            icsLines = GetSubListFromList(icsLines, "BEGIN:VCALENDAR",
                "END:VCALENDAR");

            if (icsLines == null)
            {
                // everything in ics is invalid
                throw new InvalidContentException("VCalendar not found in ics");
            }

            List<ICalEvent> apps = new List<ICalEvent>();

            StringBuilder header = new StringBuilder();
            // GetSubListFromList stops at the first END:VTIMEZONE, so only the first time zone
            // block is copied into every event's header.
            List<string> timezone = GetSubListFromList(icsLines, "BEGIN:VTIMEZONE", "END:VTIMEZONE");

            if (timezone != null)
            {
                foreach (string line in timezone)
                {
                    header.AppendLine(line);
                }
            }

            // Stays null until the first BEGIN:VEVENT, so lines before any event, including the
            // VTIMEZONE copied above, are not appended to an event body.
            StringBuilder sb = null;
            foreach (string icsLine in icsLines)
            {
                if (icsLine.StartsWith("BEGIN:VEVENT"))
                {
                    // A fresh builder per event keeps each event's lines separate; the text
                    // between an END:VEVENT and the next BEGIN:VEVENT never reaches an output
                    // calendar.
                    sb = new StringBuilder();

                    sb.AppendLine(icsLine);
                }
                else if (icsLine.StartsWith("END:VEVENT"))
                {
                    // Guards against an END:VEVENT that appears before any BEGIN:VEVENT, which
                    // would otherwise dereference a null builder.
                    if (sb != null)
                    {
                        sb.AppendLine(icsLine);

                        // The wrapper is rebuilt for each event: the opening line, the copied
                        // header lines, which already end in newlines, then the event body and the
                        // closing line.
                        StringBuilder calendartext = new StringBuilder("BEGIN:VCALENDAR");
                        calendartext.AppendLine();
                        if (header.Length > 0)
                        {
                            calendartext.Append(header);
                        }
                        calendartext.Append(sb);
                        calendartext.AppendLine("END:VCALENDAR");

                        // Only Content is set; parsing the event's properties happens later,
                        // through ParseICalEvent, on each returned text.
                        apps.Add(new ICalEvent
                        {
                            Content = calendartext.ToString(),
                        });
                    }
                }
                else if (sb != null)
                {
                    sb.AppendLine(icsLine);
                }
            }

            return apps;
        }

        /// <summary>
        /// Returns false for a cancelled event, a start outside the configured range, or, under the
        /// legacy option, a refused owner. It throws InvalidContentException when the calendar, the
        /// event block or a required date is missing or invalid.
        /// </summary>
        public bool ParseICalEvent(string ics)
        {
            // Unlike ParseICalTodo, the list keeps the whole VCALENDAR, so several setters below
            // can match lines from the time zone block as well as from the event.
            var icsLines = BuildICSLinesFromIcs(ics);

            // skip cancelled events
            if (IsCancelled(icsLines))
            {
                return false;
            }

            // Must come first because SetItemProperties receives _item.AllDay to decide whether a
            // missing DTEND may default to start plus one day.
            SetAllday(icsLines);
            // Passing false lets a recurring master store its full recurrence text in
            // RecurranceRule instead of appending exception dates.
            SetItemProperties(ics, icsLines, false, _item.AllDay);

            // Only StartDate is tested. When it fails, dates, AllDay and any recurrence rule have
            // already been written to the item, and the remaining fields stay unset.
            if (!AppointmentFilter.CheckAppointmentDateIsInRange(_configuration, _messageId, string.Empty,
                    string.Empty, _item.StartDate))
            {
                return false;
            }

            SetCommonId(icsLines);
            SetOwnerFromIcs(icsLines);

            // Under the legacy option a non-allowed owner stops the import. Otherwise ownership is
            // only recorded in IsOwner and never causes a skip.
            if (_configuration.LegacySyncEventOptions)
            {
                // Depends on FromAddress, so SetOwnerFromIcs has to run just before this check.
                if (!ItemExporterBase.AllowOwnerMigration(_configuration, _item.FromAddress, _user.ObjectRef, _importName, false))
                {
                    return false;
                }
            }
            else
            {
                _item.IsOwner = ItemExporterBase.IsAppointmentOwner(_item.FromAddress, _user.ObjectRef);
            }

            // Sequence is set before recipients and reminders. SetReminder reads StartDate, which
            // SetItemProperties has already filled.
            SetSequence(icsLines);
            SetTextContent(icsLines);
            SetTitle(icsLines);
            SetLocation(icsLines);
            SetShowFreebusy(icsLines);
            SetPrivate(icsLines);
            SetRecipientsFromIcs(icsLines);
            SetReminder(icsLines, "VEVENT");

            return true;
        }

        /// <summary>
        /// Returns the recurrence rule extended with the start and occurrence dates of the exception
        /// </summary>
        public string ParseRecurrenceExceptions(string ics)
        {
            // Returns null for a cancelled instance. Otherwise it returns the item's existing
            // RecurranceRule with DTSTART and, when the instance moved, OCCURRENCE lines appended.
            // Because the text is appended, repeated calls on the same item add more lines each
            // time.
            var icsLines = BuildICSLinesFromIcs(ics);

            // skip cancelled events
            if (IsCancelled(icsLines))
            {
                return null;
            }

            SetAllday(icsLines);
            // Passing true skips the master branch in SetItemProperties even when this instance
            // carries its own RRULE.
            SetItemProperties(ics, icsLines, true, _item.AllDay);

            return _item.RecurranceRule;
        }

        /// <summary>
        /// Has two paths. For a recurring master (an RRULE present and excludeexception false) it
        /// stores the rule, start, zone and end, then returns. Otherwise it reads RECURRENCE-ID and
        /// start, builds DTSTART/OCCURRENCE lines, and appends them to RecurranceRule only when
        /// excludeexception is true.
        /// </summary>
        private void SetItemProperties(string ics, List<string> icsLines, bool excludeexception, bool appointmentAllDay)
        {
            TimeZoneDetail zone = null;
            // Runs on both paths, so an RRULE without DTSTART, or a timed RRULE without DTEND,
            // throws even when excludeexception is true.
            var recurrenceString = GetRecurranceString(icsLines);

            var lines = GetSubListFromList(icsLines, "BEGIN:VEVENT", "END:VEVENT");
            if (lines == null)
            {
                // everything in ics is invalid
                throw new InvalidContentException("BEGIN:VEVENT or END:VEVENT not found in ics");
            }

            // handle recurring start dates if it exists
            if (!excludeexception && !string.IsNullOrEmpty(recurrenceString))
            {
                _item.RecurranceRule = recurrenceString;

                // Throws InvalidContentException when DTSTART is missing or cannot be parsed, so a
                // master without a valid start is rejected rather than given a default.
                _item.StartDate = ParseDateTimeWithException(ics, lines, ApplicationConstants.VctDtStartIcal, ref zone);
                if (zone != null)
                {
                    _item.TzId = zone.OlsonId;
                    _item.WindowsTzId = zone.WindowsName;
                }

                // Recurring masters use the same DTEND rule as single events: an all-day item
                // falls back to one day after the start.
                ParseEnddate(ics, appointmentAllDay, lines, zone);

                // recurrence rule already includes dtStart
                return;
            }

            // for recurring exceptions, we need to add dtstart to the recurrence rule

            StringBuilder sb = new StringBuilder();

            // DateTime.MinValue means "no RECURRENCE-ID"; ParseDateTime never returns it, because
            // it treats that value as a failure.
            var recurrenceId = DateTime.MinValue;
            var recurrenceIdstr = GetStringValueFor(lines, ApplicationConstants.VctRecurrenceid);
            if (!string.IsNullOrEmpty(recurrenceIdstr))
            {
                _item.IsRecurrenceException = true;
                // Parsed before DTSTART with the same ref zone, so a time zone found on
                // RECURRENCE-ID is already in zone when the start is parsed.
                recurrenceId = ParseDateTimeWithException(ics, lines, ApplicationConstants.VctRecurrenceid,
                    ref zone);
            }

            _item.StartDate = ParseDateTimeWithException(ics, lines, ApplicationConstants.VctDtStartIcal, ref zone);
            if (zone != null)
            {
                _item.TzId = zone.OlsonId;
                _item.WindowsTzId = zone.WindowsName;
            }


            // ToUniversalTime converts a Local or Unspecified value from the machine's local zone.
            // For example, a 10:00 Local start on a UTC+2 machine is written as 08:00; T and Z are
            // literal characters in this format.
            sb.AppendLine(string.Format("DTSTART:{0}", _item.StartDate.ToUniversalTime().ToString("yyyyMMddTHHmmssZ")));

            // OCCURRENCE is added only for a moved instance. A RECURRENCE-ID of 10:00 with a start
            // of 11:00 gives both lines; an unmoved instance gives DTSTART alone.
            if (_item.StartDate != recurrenceId && recurrenceId != DateTime.MinValue)
            {
                sb.AppendLine(
                    string.Format("OCCURRENCE:{0}", recurrenceId.ToUniversalTime().ToString("yyyyMMddTHHmmssZ")));
            }

            // For a plain single event the DTSTART/OCCURRENCE text is built but discarded; only
            // IsRecurrenceException and the dates reach the item.
            if (excludeexception)
            {
                _item.RecurranceRule += sb.ToString();
            }

            ParseEnddate(ics, appointmentAllDay, lines, zone);
        }

        /// <summary>
        /// A DTEND that is missing or unparseable raises InvalidContentException. For an all-day
        /// item this becomes start plus one day; for a timed item it is rethrown to the caller.
        /// </summary>
        private void ParseEnddate(string ics, bool appointmentAllDay, List<string> lines, TimeZoneDetail zone)
        {
            try
            {
                _item.EndDate = ParseDateTimeWithException(ics, lines, ApplicationConstants.VctDtEndIcal, ref zone);
            }
            catch (InvalidContentException)
            {
                // check if allday
                if (appointmentAllDay)
                {
                    _item.EndDate = _item.StartDate.AddDays(1);
                }
                else
                {
                    throw;
                }
            }

        }

        /// <summary>
        /// Used by ParseICalEvent and ParseRecurrenceExceptions. It keeps the whole unfolded
        /// VCALENDAR block, so lines outside the event stay visible to the setters.
        /// </summary>
        private List<string> BuildICSLinesFromIcs(string ics)
        {
            var icsLines = new List<string>(ics.Split(new[] { ApplicationConstants.BasLineBreak },
                StringSplitOptions.RemoveEmptyEntries));

            icsLines = GetSubListFromList(icsLines, "BEGIN:VCALENDAR",
                "END:VCALENDAR");
            if (icsLines == null)
            {
                // everything in ics is invalid
                throw new InvalidContentException("VCalendar not found in ics");
            }

            return icsLines;
        }

        /// <summary>
        /// Sets FromAddress from the first organizer line in the list. It tries each
        /// colon-separated piece in turn and falls back to extracting an address from the whole
        /// line; when nothing is found, FromAddress is an empty string.
        /// </summary>
        private void SetOwnerFromIcs(List<string> icsLines)
        {
            var organizerString = GetStringValueFor(icsLines, ApplicationConstants.VctOrganizertIcal);
            if (string.IsNullOrEmpty(organizerString))
            {
                _item.FromAddress = string.Empty;
                return;
            }

            // Drops a fixed ten-character prefix before splitting on colons; RemoveEmptyEntries
            // discards empty pieces produced by adjacent colons.
            var comps = organizerString.Substring(10).Split(new[] { ':' },
                StringSplitOptions.RemoveEmptyEntries);
            var emails = new List<string>();
            string tmpstr = null;
            foreach (var comp in comps)
            {
                // A piece ending in ";mailto" is held and glued back to the following piece with a
                // colon, so the parameters and the value after the mailto scheme form one
                // candidate.
                if (comp.EndsWith(";mailto", StringComparison.OrdinalIgnoreCase))
                {
                    tmpstr = comp;
                }
                else if (tmpstr != null)
                {
                    emails.Add(string.Format("{0}:{1}", tmpstr, comp));
                    tmpstr = null;
                }
                else
                {
                    emails.Add(comp);
                }
            }

            foreach (var email in emails)
            {
                // Scheme markers and directory-style identifiers are skipped, so the loop moves on
                // to the piece that holds the actual address.
                if (email == null
                    || email.StartsWith("MAILTO", StringComparison.OrdinalIgnoreCase)
                    || email.StartsWith("X500:", StringComparison.OrdinalIgnoreCase)
                    || email.StartsWith("urn:", StringComparison.OrdinalIgnoreCase)
                    || email.StartsWith("mapiuuid:RTMAF", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // The first candidate from which StringUtil.ExtractEmailAddress returns a
                // non-empty value wins; later pieces are ignored.
                var emailAddress = StringUtil.ExtractEmailAddress(email);
                if (!string.IsNullOrEmpty(emailAddress))
                {
                    _item.FromAddress = emailAddress;
                    return;
                }
            }

            //in case organizer is not in the previous formats
            {
                // Reached when no piece yields an address, for example when the organizer line is
                // not colon-separated in the expected way; it gives an empty string rather than
                // null.
                var emailAddress = StringUtil.ExtractEmailAddress(organizerString);
                _item.FromAddress = string.IsNullOrEmpty(emailAddress) ? string.Empty : emailAddress;
            }
        }

        /// <summary>
        /// Every matching line is tried, and the last one whose text after a fixed nine-character
        /// prefix parses as an int sets Sequence. If none parses, Sequence keeps its previous
        /// value.
        /// </summary>
        private void SetSequence(List<string> icsLines)
        {
            var squenceList = GetAllValuesFor(icsLines, ApplicationConstants.VctSequenceIcal);
            foreach (var resultList in squenceList)
            {
                if (int.TryParse(resultList.Substring(9), out var sequence))
                {
                    _item.Sequence = sequence;
                }
            }
        }

        /// <summary>
        /// Each status line is checked in turn, so the last line that contains a known keyword
        /// decides Status. A line with none of the keywords leaves the previous value unchanged.
        /// </summary>
        private void SetTaskStatus(List<string> icsLines)
        {
            var statusList = GetAllValuesFor(icsLines, ApplicationConstants.VctStatusIcal);

            foreach (var resultList in statusList)
            {
                // Order matters because Contains matches substrings anywhere in the line,
                // including parameters; the first keyword found in this chain wins for that line.
                if (resultList.Contains("WAITING-ON-OTHERS"))
                {
                    _item.Status = TaskStatus.WaitingOnOthers;
                }
                else if (resultList.Contains("DEFERRED"))
                {
                    _item.Status = TaskStatus.Deferred;
                }
                else if (resultList.Contains("IN-PROCESS"))
                {
                    _item.Status = TaskStatus.InProgress;
                }
                else if (resultList.Contains(ApplicationConstants.status_Compiled))
                {
                    _item.Status = TaskStatus.Completed;
                }
                else if (resultList.Contains("NOT-STARTED"))
                {
                    _item.Status = TaskStatus.NotStarted;
                }
            }
        }

        /// <summary>
        /// The literal "PERCENT-COMPLETE" plus its separator is seventeen characters, which
        /// Substring skips. double.TryParse uses the current culture, and the last parsable line
        /// wins.
        /// </summary>
        private void SetPercentageCompleted(List<string> icsLines)
        {
            var lineListPC = GetAllValuesFor(icsLines, "PERCENT-COMPLETE");

            foreach (var resultList in lineListPC)
            {
                if (double.TryParse(resultList.Substring(17), out var percentCompleted))
                {
                    _item.PercentageComplete = percentCompleted;
                }
            }
        }

        /// <summary>
        /// Adds one entry per attendee line that contains an extractable address, formatted as the
        /// address, a colon, and the integer value of RecipientType. Lines without an address are
        /// skipped.
        /// </summary>
        private void SetRecipientsFromIcs(List<string> icsLines)
        {
            var lineList = GetAllValuesFor(icsLines, ApplicationConstants.VctAttendeeIcal);
            foreach (var resultList in lineList)
            {
                var eamilAddress = StringUtil.ExtractEmailAddress(resultList);
                if (!string.IsNullOrEmpty(eamilAddress))
                {
                    var recipientType = mireza.Common.RecipientType.Unknown;

                    // Splitting on both ';' and ':' turns each parameter into its own piece. Only
                    // pieces with exactly one '=' are read as key and value, and the comparisons
                    // are case-sensitive.
                    var items = resultList.Split(new[] { ';', ':' });
                    // Starts true, which routes the entry to AddTo; only an RSVP=FALSE parameter
                    // flips it, and the entry then goes to AddCc.
                    bool cc = true;
                    foreach (var item in items)
                    {
                        var keypair = item.Split('=');
                        if (keypair.Length == 2)
                        {
                            if (keypair[0].Equals("RSVP") && keypair[1].Equals("FALSE"))
                            {
                                cc = false;
                            }
                            else if (keypair[0].Equals("ROLE"))
                            {
                                // A ROLE value other than these three leaves the type as Unknown,
                                // which is written as its integer value.
                                if (keypair[1].Equals("REQ-PARTICIPANT"))
                                {
                                    recipientType = mireza.Common.RecipientType.Required;
                                }
                                else if (keypair[1].Equals("OPT-PARTICIPANT"))
                                {
                                    recipientType = mireza.Common.RecipientType.Optional;
                                }
                                else if (keypair[1].Equals("NON-PARTICIPANT"))
                                {
                                    recipientType = mireza.Common.RecipientType.Resource;
                                }
                            }
                        }
                    }

                    if (cc)
                    {
                        _item.AddTo(eamilAddress + ":" + (int)recipientType);
                    }
                    else
                    {
                        _item.AddCc(eamilAddress + ":" + (int)recipientType);
                    }
                }
            }
        }

        /// <summary>
        /// Looks only at the first status line in the list, which for events covers the whole
        /// calendar. A later status line is never consulted.
        /// </summary>
        private bool IsCancelled(List<string> icsLines)
        {
            var statusEvent = GetStringValueFor(icsLines, ApplicationConstants.VctStatusIcal);
            if (!string.IsNullOrEmpty(statusEvent) && statusEvent.Contains(ApplicationConstants.status_Cancelled))
            {
                return true;
            }

            return false;
        }

        private void SetPrivate(List<string> icsLines)
        {
            // Uses the first class line in the list. A missing line counts the same as a
            // non-private class.
            var cls = GetStringValueFor(icsLines, ApplicationConstants.VctClassIcal);
            if (!string.IsNullOrEmpty(cls))
            {
                // Both PRIVATE and CONFIDENTIAL mark the item private; any other class, or none,
                // clears the flag.
                if (cls.Contains("PRIVATE") || cls.Contains("CONFIDENTIAL"))
                {
                    _item.Private = true;
                    return;
                }
            }
            _item.Private = false;
        }

        /// <summary>
        /// Sets ShowBusy and FreeBusyType from the transparency line, or, when that is absent, from
        /// the busy-status line. A value with no recognised keyword, or no line at all, gives None
        /// with ShowBusy false.
        /// </summary>
        private void SetShowFreebusy(List<string> icsLines)
        {
            var show = GetStringValueFor(icsLines, ApplicationConstants.VctTransparasyIcal);
            if (string.IsNullOrEmpty(show))
            {
                show = GetStringValueFor(icsLines, ApplicationConstants.VctXmicrosoftCdoBusystatus);
            }
            if (!string.IsNullOrEmpty(show))
            {
                // TRANSPARENT is tested first, so a value containing it is treated as Free even if
                // it also contains one of the later keywords.
                if (show.Contains("TRANSPARENT"))
                {
                    _item.ShowBusy = false;
                    _item.FreeBusyType = FreeBusyType.Free;
                }
                else if (show.Contains("TENTATIVE"))
                {
                    _item.ShowBusy = true;
                    _item.FreeBusyType = FreeBusyType.Tentative;
                }
                else if (show.Contains("BUSY") || show.Contains("OPAQUE"))
                {
                    _item.ShowBusy = true;
                    _item.FreeBusyType = FreeBusyType.Busy;
                }
                else if (show.Contains("OUTOFOFFICE"))
                {
                    _item.ShowBusy = true;
                    _item.FreeBusyType = FreeBusyType.OutOfOffice;
                }
                else
                {
                    _item.FreeBusyType = FreeBusyType.None;
                    _item.ShowBusy = false;
                }
            }
            else
            {
                _item.FreeBusyType = FreeBusyType.None;
                _item.ShowBusy = false;
            }
        }

        /// <summary>
        /// AllDay is true only when the first start line in the list contains
        /// ApplicationConstants.dateFormanDay. A missing start line gives false.
        /// </summary>
        private void SetAllday(List<string> icsLines)
        {
            var valueDateTime = GetStringValueFor(icsLines, ApplicationConstants.VctDtStartIcal);
            if (!string.IsNullOrEmpty(valueDateTime) && valueDateTime.Contains(ApplicationConstants.dateFormanDay))
            {
                _item.AllDay = true;
                return;
            }
            _item.AllDay = false;
        }

        /// <summary>
        /// Sets CommonId from the first UID line. A missing line gives an empty string, and the
        /// value is otherwise normalised by InternalAppointment.GetCommonId.
        /// </summary>
        private void SetCommonId(List<string> icsLines)
        {
            var commonID = GetStringValueFor(icsLines, ApplicationConstants.VctUidIcal);
            if (string.IsNullOrEmpty(commonID))
            {
                _item.CommonId = string.Empty;
                return;
            }

            // Drops a fixed four-character prefix, then splits on the XML-encoded CR LF sequence;
            // RemoveEmptyEntries discards empty pieces between consecutive sequences.
            var uidLines = commonID.Substring(4).Split(new[] { "&#xD;&#xA;" }, StringSplitOptions.RemoveEmptyEntries);
            var sb = new StringBuilder();
            foreach (var stTempString in uidLines)
            {
                // Rejoins the pieces with real newlines; Trim then removes the trailing newline
                // added after the last piece.
                sb.AppendLine(stTempString);
            }

            _item.CommonId = InternalAppointment.GetCommonId(_configuration, sb.ToString().Trim());
        }

        private void SetLocation(List<string> icsLines)
        {
            var locList = GetStringValueFor(icsLines, ApplicationConstants.VctLocationIcal);
            if (string.IsNullOrEmpty(locList))
            {
                _item.Location = string.Empty;
                return;
            }
            // Drops a fixed nine-character prefix and runs the rest through GetValue; an empty
            // remainder gives an empty Location.
            _item.Location = GetValue(locList.Substring(9));

        }

        private void SetTitle(List<string> icsLines)
        {
            var titleList = GetStringValueFor(icsLines, ApplicationConstants.VctSummaryIcal);
            if (string.IsNullOrEmpty(titleList))
            {
                _item.Title = string.Empty;
                return;
            }
            // Drops a fixed eight-character prefix before the same GetValue substitution used for
            // location and description.
            _item.Title = GetValue(titleList.Substring(8));
        }

        /// <summary>
        /// Builds TextContent from the first description line, with the XML-encoded CR LF sequence
        /// turned into real line breaks. A missing line gives an empty string.
        /// </summary>
        private void SetTextContent(List<string> icsLines)
        {
            var tcList = GetStringValueFor(icsLines, ApplicationConstants.VctDescriptionIcal);
            if (string.IsNullOrEmpty(tcList))
            {
                _item.TextContent = string.Empty;
                return;
            }

            // StringSplitOptions.None keeps empty pieces, so blank lines inside the description
            // survive as empty lines in the output.
            string[] resultList = tcList.Substring(12).
                Split(new[] { "&#xD;&#xA;", string.Concat("&#xD;&#xA;", ApplicationConstants.VctDtEndIcal, ":") }, StringSplitOptions.None);

            var sb = new StringBuilder();
            foreach (var stTempString in resultList)
            {
                // AppendLine after every piece means the text always ends with a newline, even for
                // a one-line description.
                sb.AppendLine(GetValue(stTempString));
            }

            _item.TextContent = sb.ToString();
        }

        /// <summary>
        /// The replacements are chained, so each one works on the output of the previous one;
        /// reordering them changes the result whenever one replacement produces text that a later
        /// one matches.
        /// </summary>
        private static string GetValue(string str)
        {
            return str.Replace(ApplicationConstants.colon, " ")
                    .Replace(ApplicationConstants.comma, " ")
                    .Replace(ApplicationConstants.semiColon, ApplicationConstants.basSemiColonChr)
                    .Replace(ApplicationConstants.backSlash2, ApplicationConstants.basBackSlashChr)
                    .Replace(ApplicationConstants.x20, ApplicationConstants.basSemiColonChr)
                    .Replace(ApplicationConstants.xA0, ApplicationConstants.basBackSlashChr);
        }

        /// <summary>
        /// Reads the first VALARM in the list and sets Reminder and ReminderTime from its first
        /// trigger line. It throws InvalidContentException when the named component block is
        /// missing; with no alarm or no trigger, the reminder fields are left as they were.
        /// </summary>
        private void SetReminder(List<string> icsLines, string componentName)
        {
            Logger.Debug("Looking for reminders {0}", _messageId);
            if (GetSubListFromList(icsLines, "BEGIN:" + componentName,
                "END:" + componentName) == null)
            {
                // everything in ics is invalid
                throw new InvalidContentException("BEGIN:VEVENT or END:VEVENT not found in ics");
            }

            var alarmLine = GetSubListFromList(icsLines, "BEGIN:VALARM",
                "END:VALARM");

            if (alarmLine != null)
            {
                var triggerStr = GetStringValueFor(alarmLine, ApplicationConstants.VctTriggerIcal);
                if (string.IsNullOrEmpty(triggerStr))
                {
                    return;
                }
                Logger.Debug("Found reminder value {0} {1}", triggerStr, _messageId);

                // Reminder and a default of 5 minutes are set before parsing. A trigger without a
                // colon, an unparseable time or an invalid duration therefore still leaves a
                // 5-minute reminder switched on.
                _item.Reminder = true;
                _item.ReminderTime = 5;
                var hasReminder = true;
                var beforeEvent = true;
                if (triggerStr.Contains("DISPLAY"))
                {
                    hasReminder = false;
                }
                else if (triggerStr.Contains("EMAIL"))
                {
                    beforeEvent = false;
                }

                var index = triggerStr.LastIndexOf(':');
                if (index == -1)
                {
                    return;
                }
                var timeString = triggerStr.Substring(index + 1);
                if (!hasReminder)
                {
                    try
                    {
                        // Reached only for DISPLAY triggers, where beforeEvent is still true. The
                        // value is StartDate minus the parsed time, truncated to whole minutes: a
                        // 10:00 start and a 09:45 trigger give 15.
                        var dt = DateTime.ParseExact(timeString, ApplicationConstants.userDateTime, CultureInfo.InvariantCulture);
                        _item.Reminder = true;
                        _item.ReminderTime =
                            (int)(beforeEvent
                                ? (_item.StartDate - dt).TotalMinutes
                                : (_item.EndDate - dt).TotalMinutes);
                    }
                    catch (Exception e)
                    {
                        // Any parse failure is logged and swallowed, so a bad absolute trigger
                        // never aborts the item.
                        Logger.Warn($"Error parsing reminder time {e.Message}");
                    }
                }
                else
                {
                    // StringUtil.ExtractTimeMins signals failure with int.MaxValue, which is
                    // checked before the value is used.
                    var toffset = StringUtil.ExtractTimeMins(timeString);
                    if (toffset == int.MaxValue)
                    {
                        Logger.Warn("Invalid reminder time format {0}", timeString);
                        return;
                    }

                    // A duration starting with PT keeps the extracted minutes as they are. Any
                    // other text, such as one starting with a minus sign, has the value negated.
                    if (timeString.StartsWith("PT"))
                    {
                        _item.ReminderTime = toffset;
                    }
                    else
                    {
                        _item.ReminderTime = -toffset;
                    }
                }
            }
        }

        /// <summary>
        /// Used for tasks. It never throws and returns DateTimeUtility.EpochTime when the tag is
        /// absent or ICalHelper.GetDtDateTime fails for any reason.
        /// </summary>
        private DateTime ParseDateTimeItem(string ics, List<string> lines, string startTag,
            ref TimeZoneDetail zone)
        {
            var value = GetStringValueFor(lines, startTag);

            if (string.IsNullOrEmpty(value))
            {
                return DateTimeUtility.EpochTime;
            }

            try
            {
                return ICalHelper.GetDtDateTime(ics, value, ref zone);
            }
            catch (Exception)
            {
                return DateTimeUtility.EpochTime;
            }
        }

        /// <summary>
        /// The strict counterpart used for events. A missing tag and an invalid value both end as
        /// InvalidContentException, which ParseEnddate relies on to catch either case.
        /// </summary>
        private DateTime ParseDateTimeWithException(string ics, List<string> lines, string startTag,
            ref TimeZoneDetail zone)
        {
            var value = GetStringValueFor(lines, startTag);
            if (string.IsNullOrEmpty(value))
            {
                throw new InvalidContentException(String.Format("{0} not found in ics", startTag));
            }

            return ParseDateTime(ics, value, ref zone);
        }

        /// <summary>
        /// Wraps every helper exception in InvalidContentException and also rejects
        /// DateTime.MinValue, so callers can treat that value as "not set".
        /// </summary>
        private static DateTime ParseDateTime(string ics, string value, ref TimeZoneDetail zone)
        {
            DateTime result;
            try
            {
                result = ICalHelper.GetDtDateTime(ics, value, ref zone);
            }
            catch (Exception ex)
            {
                throw new InvalidContentException(String.Format("Invalid DateTime found in ics tag {0} {1}", value, ex.Message));
            }

            if (result == DateTime.MinValue)
            {
                throw new InvalidContentException(String.Format("No valid DateTime found in ics tag {0}", value));
            }

            return result;
        }

        /// <summary>
        /// Returns the whole first line that starts with the tag, prefix included, which is why
        /// callers strip fixed-length prefixes. It returns an empty string, never null, when
        /// nothing matches.
        /// </summary>
        private string GetStringValueFor(List<string> icsLines, string startTag)
        {
            foreach (var src in icsLines)
            {
                // StartsWith matches prefixes, so a longer property name that begins with the same
                // text as the tag is also matched.
                if (src.StartsWith(startTag))
                {
                    return src;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Never returns null; no match yields an empty list, so callers can loop over the result
        /// without checking.
        /// </summary>
        private List<string> GetAllValuesFor(List<string> lines, string startTag)
        {
            var result = new List<string>();
            foreach (var src in lines)
            {
                if (src.StartsWith(startTag))
                {
                    result.Add(src);
                }
            }
            return result;
        }

        /// <summary>
        /// Joins one BEGIN/END block into a single string. Each new line is separated by a newline,
        /// and continuation lines are glued on without their leading space. It returns null if the
        /// end tag is never reached, and the last line has no trailing newline.
        /// </summary>
        private string GetAllValuesFor(List<string> lines, string startTag, string endTag)
        {
            // get head and then glob all lines until end and attach to head
            // used to extract single lines e.g. the main body
            var sb = new StringBuilder();
            bool found = false;

            for (int i = 0; i < lines.Count; i++)
            {
                var src = lines[i];
                if (src.StartsWith(startTag))
                {
                    sb.Append(src);
                    found = true;
                }
                else if (found)
                {
                    if (!src.StartsWith(" "))
                    {
                        sb.AppendLine();
                        sb.Append(src);
                    }
                    else
                    {
                        // For example, "TZID:A" followed by " B" becomes "TZID:AB", because
                        // Substring(1) removes exactly one leading space.
                        sb.Append(src.Substring(1));
                    }

                    if (src.Equals(endTag))
                    {
                        return sb.ToString();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the lines from the first start-tag line to the end-tag line, with continuation
        /// lines merged into the previous entry. Lines before the start are dropped, and the result
        /// is null if the start is missing or the end never follows.
        /// </summary>
        private List<string> GetSubListFromList(List<string> lines, string startTag,
            string endTag)
        {
            // get head and then glob all lines until end and attach to head
            // used to extract single lines e.g. the main body
            var result = new List<string>();
            bool valueCopied = false;
            string src;
            string temp;

            for (int i = 0; i < lines.Count; i++)
            {
                src = lines[i];
                if (src.StartsWith(startTag))
                {
                    result.Add(src);
                    valueCopied = true;
                }
                else if (valueCopied)
                {
                    // Only a leading space marks a continuation; its first character is removed,
                    // so "SUMMARY:Te" followed by " st" becomes "SUMMARY:Test".
                    if (src.StartsWith(" "))
                    {
                        temp = result[result.Count - 1];
                        temp += src.Substring(1);
                        result[result.Count - 1] = temp;
                    }
                    else
                    {
                        result.Add(src);
                    }
                    // The end tag must equal the whole line; a line that only starts with it does
                    // not end the block.
                    if (src.Equals(endTag))
                    {
                        return result;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null for an event without RRULE. Otherwise it builds the recurrence text from
        /// the first VTIMEZONE block, DTSTART, DTEND or a derived all-day end, the RRULE, and every
        /// EXDATE line. It throws when DTSTART is missing, or when DTEND is missing on a timed
        /// event.
        /// </summary>
        private string GetRecurranceString(List<string> icsLines)
        {
            Logger.Debug("Looking for recurrence rule {0}", _messageId);
            var eventLines = GetSubListFromList(icsLines, "BEGIN:VEVENT", "END:VEVENT");
            if (eventLines == null)
            {
                // everything in ics is invalid
                throw new InvalidContentException("BEGIN:VEVENT or END:VEVENT not found in ics");
            }

            var rrule = GetStringValueFor(eventLines, ApplicationConstants.VctRruleIcal);
            if (string.IsNullOrEmpty(rrule))
            {
                return null;
            }

            var sb = new StringBuilder();
            // Uses the string overload, so the time zone block arrives as one newline-joined piece
            // rather than a list.
            var timezone = GetAllValuesFor(icsLines, "BEGIN:VTIMEZONE", "END:VTIMEZONE");
            var dtStart = GetStringValueFor(eventLines, ApplicationConstants.VctDtStartIcal);
            var dtEnd = GetStringValueFor(eventLines, ApplicationConstants.VctDtEndIcal);
            if (!string.IsNullOrEmpty(timezone))
            {
                sb.AppendLine(timezone);
            }

            if (string.IsNullOrEmpty(dtStart))
            {
                throw new InvalidContentException("Start date of recurring event not found in ics");
            }

            sb.AppendLine(dtStart);

            if (string.IsNullOrEmpty(dtEnd))
            {
                // Reads the same line as dtStart, so the all-day test matches the one SetAllday
                // applies to its own list.
                var valueDateTime = GetStringValueFor(eventLines, ApplicationConstants.VctDtStartIcal);
                if (!string.IsNullOrEmpty(valueDateTime) && valueDateTime.Contains(ApplicationConstants.dateFormanDay))
                {
                    TimeZoneDetail zone = null;
                    // ParseDateTime is given no ics text here; only the DTSTART value itself is
                    // available to ICalHelper.GetDtDateTime.
                    var start = ParseDateTime(null, dtStart, ref zone);
                    // The derived end is one day after the parsed start, written with
                    // ApplicationConstants.dateFormatDayValue into
                    // ApplicationConstants.VctDtEndAllDayFormat.
                    sb.Append(string.Format(ApplicationConstants.VctDtEndAllDayFormat, start.AddDays(1).ToString(ApplicationConstants.dateFormatDayValue)));
                }
                else
                {
                    throw new InvalidContentException("End date of recurring event not found in ics");
                }
            }
            else
            {
                sb.AppendLine(dtEnd);
            }

            sb.AppendLine(rrule);

            // EXDATE lines come from the whole calendar list, not only the event block, and are
            // appended in the order they appear.
            var exceptionDates = GetAllValuesFor(icsLines, ApplicationConstants.VctExdateIcal);
            if (exceptionDates != null && exceptionDates.Count > 0)
            {
                foreach (var exceptionDate in exceptionDates)
                {
                    sb.AppendLine(exceptionDate);
                }
            }

            return sb.ToString();
        }
    }
}
