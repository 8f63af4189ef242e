/*
 * Converts calendar items in both directions between the Exchange library's Appointment objects
 * and InternalAppointment, the migration model. ToInternalAppointment reads an exported item,
 * resolves its Windows time zone, turns attendees into "address:code" strings and folds any
 * recurrence into an iCalendar text block. ConvertRecurringAppointments goes the other way and
 * expands that block into AppointmentConverter instances, each built by ToExchangeAppointment,
 * which restores extended MAPI properties, the organizer, attendees and free/busy state.
 * BuildAppointmentString and GetResponseInvitation must agree on the response codes, because one
 * writes the strings the other parses. Each AppointmentConverter wraps one Appointment that is set
 * after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Independentsoft.Exchange;
using Appointment = Independentsoft.Exchange.Appointment;
using Attendee = Independentsoft.Exchange.Attendee;
using Recurrence = Independentsoft.Exchange.Recurrence;
using ResponseType = Independentsoft.Exchange.ResponseType;
using mireza.Common;
using ItemId = Independentsoft.Exchange.ItemId;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using ExchangeService = mireza.Migration.ExchangeWS.ExchangeService;
using NLog;

/// <summary>
/// Converts appointments between Exchange and the internal format
/// </summary>
internal sealed class AppointmentConverter : AttachmentImportMessage
{
    /// <summary>
    /// Shared by all conversions; raw time-zone fields and built recurrence rules are logged at
    /// Debug, and recurrence offset failures at Trace.
    /// </summary>
    private static readonly NLog.Logger msLogger = LogManager.GetLogger("xyz");

    /// <summary>
    /// Null until SetAppointment is called, so GetAppointment callers rely on ToExchangeAppointment
    /// having set it first.
    /// </summary>
    private Appointment oAppointment;
    public Appointment GetAppointment()
    {
        return oAppointment;
    }
    public void SetAppointment(Appointment pAppointment)
    {
        oAppointment = pAppointment;
    }
    /// <summary>
    /// The id and size go to AttachmentImportMessage; ToExchangeAppointment passes the internal
    /// item's Id and MessageSize.
    /// </summary>
    public AppointmentConverter(String id, int size) : base(id, size) { }

    /// <summary>
    /// Joins the Exchange item id and the environment label with " - ", so id "X" from environment
    /// "src" gives "X - src". ToInternalAppointment passes its prefix as the label.
    /// </summary>
    public static string FormatItemId(ItemId pItemId, string sourceEnvironment)
    {
        return String.Format("{0} - {1}", pItemId.Id, sourceEnvironment);
    }

    /// <summary>
    /// Builds an InternalAppointment from an exported Exchange item. Scalar fields are copied
    /// first. The time zone is then resolved according to the platform version, which also yields
    /// zone-converted start and end times that are used only when the item recurs. Attendees become
    /// "address:code" strings, and the base class adds attachments last.
    /// </summary>
    public static InternalAppointment ToInternalAppointment(Configuration pConfig, Appointment pAppointment, ExchangeService pExchangeService, CategoryManager pCategoryManager, string pPrefix)
    {
        var internalAppointment = new InternalAppointment(pConfig, pPrefix);
        // Items without an ItemId keep whatever Id the InternalAppointment constructor gave them.
        if (pAppointment.ItemId != null)
        {
            internalAppointment.Id = FormatItemId(pAppointment.ItemId, pPrefix);
        }

        internalAppointment.CommonId = InternalAppointment.GetCommonId(pConfig, pAppointment.Uid);

        // State is read as a bit field: bit 0x1 set marks a meeting, and bit 0x2 set clears
        // IsOwner. State 3 gives a meeting not owned by this mailbox; State 0 gives an owned plain
        // appointment.
        internalAppointment.ExchangeIsMeeting = (pAppointment.State & 0x1) == 0x1;
        internalAppointment.IsOwner = !((pAppointment.State & 0x2) == 0x2);

        // Each of these extended properties is optional. A missing one leaves the matching
        // internal field at its default, and ToExchangeAppointment then writes a fresh value
        // instead of the source value.
        var extendedPropertyCandidate = pAppointment.ExtendedProperties[MapiPropertyTag.PR_MESSAGE_DELIVERY_TIME];
        if (extendedPropertyCandidate != null)
        {
            internalAppointment.ExchangeMessageDeliveryTime = extendedPropertyCandidate.Value;
        }

        extendedPropertyCandidate = pAppointment.ExtendedProperties[MapiPropertyTag.PR_CLIENT_SUBMIT_TIME];
        if (extendedPropertyCandidate != null)
        {
            internalAppointment.ExchangeClientSubmitTime = extendedPropertyCandidate.Value;
        }

        extendedPropertyCandidate = pAppointment.ExtendedProperties[MapiPropertyTag.PR_MESSAGE_FLAGS];
        if (extendedPropertyCandidate != null)
        {
            internalAppointment.ExchangeMessageFlags = extendedPropertyCandidate.Value;
        }

        extendedPropertyCandidate = pAppointment.ExtendedProperties[MapiPropertyCatalog.PropertyId35];
        if (extendedPropertyCandidate != null)
        {
            internalAppointment.ExchangeCleanGlobalObjectId = extendedPropertyCandidate.Value;
        }

        // The flag is kept only when the stored text parses as a boolean; any other text leaves
        // ExchangeIsInvitesSent unchanged.
        extendedPropertyCandidate = pAppointment.ExtendedProperties[MapiPropertyCatalog.PropertyId33321];
        if (extendedPropertyCandidate != null && Boolean.TryParse(extendedPropertyCandidate.Value, out bool invitesSent))
        {
            internalAppointment.ExchangeIsInvitesSent = invitesSent;
        }

        // An empty subject falls back to the appointment object's string form, so the title is not
        // left empty.
        internalAppointment.Title = !string.IsNullOrEmpty(pAppointment.Subject) ? pAppointment.Subject : $"{pAppointment}";

        // Without an organizer address, both sender fields become empty strings rather than null,
        // and ToExchangeAppointment then writes no organizer data. A blank organizer name falls
        // back to the address.
        if (pAppointment.Organizer != null && !string.IsNullOrEmpty(pAppointment.Organizer.EmailAddress))
        {
            internalAppointment.FromAddress = pAppointment.Organizer.EmailAddress;
            internalAppointment.FromName = String.IsNullOrEmpty(pAppointment.Organizer.Name) ? internalAppointment.FromAddress : pAppointment.Organizer.Name;
        }
        else
        {
            internalAppointment.FromName = string.Empty;
            internalAppointment.FromAddress = string.Empty;
        }

        // An empty location leaves Location at its default instead of copying the empty string.
        if (!string.IsNullOrEmpty(pAppointment.Location))
        {
            internalAppointment.Location = pAppointment.Location;
        }

        // The typed body fills only one of the two content fields. The plain and HTML alternates
        // below fill whichever field is still empty, so both may end up set.
        if (pAppointment.Body != null)
        {
            if (pAppointment.Body.Type.Equals(BodyType.Html))
            {
                internalAppointment.HtmlContent = pAppointment.Body.Text;
            } else
            {
                internalAppointment.TextContent = pAppointment.Body.Text;
            }
        }
                    
        if (string.IsNullOrEmpty(internalAppointment.TextContent) && !string.IsNullOrEmpty(pAppointment.BodyPlainText))
        {
            internalAppointment.TextContent = pAppointment.BodyPlainText;
        }
        if (string.IsNullOrEmpty(internalAppointment.HtmlContent) && !string.IsNullOrEmpty(pAppointment.BodyHtmlText))
        {
            internalAppointment.HtmlContent = pAppointment.BodyHtmlText;
        }

        internalAppointment.StartDate = pAppointment.StartTime;
        internalAppointment.EndDate = pAppointment.EndTime;

        // These stay MinValue when no zone is resolved, and the recurrence block then falls back
        // to the unconverted start and end.
        DateTime parsedStart = DateTime.MinValue;
        DateTime parsedEnd = DateTime.MinValue;

        // Newer platforms read only StartTimeZone, so an item without one gets no WindowsTzId and
        // no converted times. TzId is set only when the Windows id is a key in WindowsMap.
        if (PlatformVersionHelper.IsExchangeWSExportVersionNewerThan2007(pConfig.MigrationPlatform))
        {
            if (pAppointment.StartTimeZone != null && !String.IsNullOrEmpty(pAppointment.StartTimeZone.Id))
            {
                internalAppointment.WindowsTzId = pAppointment.StartTimeZone.Id;
                if (TimeZoneUtil.WindowsMap.ContainsKey(internalAppointment.WindowsTzId))
                {
                    internalAppointment.TzId = TimeZoneUtil.WindowsMap[internalAppointment.WindowsTzId];
                }

                parsedStart = DateTimeUtility.ConvertTimeBySystem(internalAppointment.StartDate, pAppointment.StartTimeZone.Id);
                parsedEnd = DateTimeUtility.ConvertTimeBySystem(internalAppointment.EndDate, pAppointment.StartTimeZone.Id);
            }
        }
        else if (pConfig.MigrationPlatform == MigrationPlatformExport.ExchangeEWS2007)
        {
            // On the 2007 platform the raw zone fields are logged first. Any exception thrown
            // while reading them is swallowed, so logging cannot stop the conversion.
            try
            {
                if (pAppointment.MeetingTimeZone != null)
                {
                    msLogger.Debug("pAppointment.MeetingTimeZone.Name -> " + pAppointment.MeetingTimeZone.Name);
                }


                if (pAppointment.TimeZone != null)
                {
                    msLogger.Debug("pAppointment.TimeZone -> " + pAppointment.TimeZone);
                }

                if (pAppointment.StartTimeZone != null)
                {
                    msLogger.Debug("pAppointment.StartTimeZone.Id -> " + pAppointment.StartTimeZone.Id);
                }

            } catch { }
            // On 2007 the zone is taken from MeetingTimeZone.Name, then StartTimeZone.Id, then the
            // free-text TimeZone. The first one present wins and becomes WindowsTzId.
            if (pAppointment.MeetingTimeZone != null && !String.IsNullOrEmpty(pAppointment.MeetingTimeZone.Name))
            {
                internalAppointment.WindowsTzId = pAppointment.MeetingTimeZone.Name;
                if (TimeZoneUtil.WindowsMap.ContainsKey(internalAppointment.WindowsTzId))
                {
                    internalAppointment.TzId = TimeZoneUtil.WindowsMap[internalAppointment.WindowsTzId];
                }

                parsedStart = DateTimeUtility.ConvertTimeBySystem(internalAppointment.StartDate, pAppointment.MeetingTimeZone.Name);
                parsedEnd = DateTimeUtility.ConvertTimeBySystem(internalAppointment.EndDate, pAppointment.MeetingTimeZone.Name);
            }
            else
            {
                // Any exception in this lookup or conversion is only logged at Debug. WindowsTzId
                // may already be set by then while parsedStart and parsedEnd stay MinValue.
                try
                {
                    if (pAppointment.StartTimeZone != null && !String.IsNullOrEmpty(pAppointment.StartTimeZone.Id))
                    {
                        internalAppointment.WindowsTzId = pAppointment.StartTimeZone.Id;
                        if (TimeZoneUtil.WindowsMap.ContainsKey(internalAppointment.WindowsTzId))
                        {
                            internalAppointment.TzId = TimeZoneUtil.WindowsMap[internalAppointment.WindowsTzId];
                        }

                        parsedStart = DateTimeUtility.ConvertTimeBySystem(internalAppointment.StartDate, pAppointment.StartTimeZone.Id);
                        parsedEnd = DateTimeUtility.ConvertTimeBySystem(internalAppointment.EndDate, pAppointment.StartTimeZone.Id);
                    }
                    else if (pAppointment.TimeZone != null && !String.IsNullOrEmpty(pAppointment.TimeZone))
                    {
                        // The free-text zone is used as it stands when it is already a WindowsMap
                        // key. Otherwise it is treated as a display name and looked up through
                        // WindowsIdFromDisplay.
                        string zone = null;
                        if (TimeZoneUtil.WindowsMap.ContainsKey(pAppointment.TimeZone))
                        {
                            zone = pAppointment.TimeZone;
                        } else
                        {
                            zone = TimeZoneUtil.WindowsIdFromDisplay(pAppointment.TimeZone);
                        }
                        
                        // With no match, the configured export zone is used. If that is not a
                        // WindowsMap key either, it is compared against the display names in
                        // OlsonMap and replaced by the matching Windows name; it is kept as
                        // configured when nothing matches.
                        if (zone == null)
                        {
                            zone = pConfig.Exchange2007WsExportTimeZone;
                            if (!TimeZoneUtil.WindowsMap.ContainsKey(zone))
                            {
                                var timeZone = TimeZoneUtil.OlsonMap.Values.FirstOrDefault(o => o.WindowsDisplayName.Equals(zone));
                                if (timeZone != null)
                                {
                                    zone = timeZone.WindowsName;
                                }
                            }
                        }

                        internalAppointment.WindowsTzId = zone;
                        if (TimeZoneUtil.WindowsMap.ContainsKey(internalAppointment.WindowsTzId))
                        {
                            internalAppointment.TzId = TimeZoneUtil.WindowsMap[internalAppointment.WindowsTzId];
                        }

                        parsedStart = DateTimeUtility.ConvertTimeBySystem(internalAppointment.StartDate, zone);
                        parsedEnd = DateTimeUtility.ConvertTimeBySystem(internalAppointment.EndDate, zone);
                    }
                } catch (Exception ex)
                {                                                
                    msLogger.Debug("Appointment Details Exception: " + ex.Message);
                }
            }
        }

        internalAppointment.AllDay = pAppointment.IsAllDayEvent;
        // Items whose class is "IPM.Note" are marked private, as well as items with Private
        // sensitivity.
        internalAppointment.Private = pAppointment.Sensitivity == Sensitivity.Private || "IPM.Note".Equals(pAppointment.ItemClass);
        // Being the organizer, or giving any explicit response including Decline, counts as
        // accepted; every other response gives false.
        if (pAppointment.MyResponse == ResponseType.Organizer || pAppointment.MyResponse == ResponseType.Accept || pAppointment.MyResponse == ResponseType.Tentative || pAppointment.MyResponse == ResponseType.Decline)
        {
            internalAppointment.Accepted = true;
        }
        else
        {
            internalAppointment.Accepted = false;
        }

        // Categories found in the manager's cache carry its color as ColorIndex, while unknown
        // names get a category with only the name. Without a manager or without categories, the
        // list is left as the constructor made it.
        if (pCategoryManager != null && pAppointment.Categories != null)
        {
            internalAppointment.Categories = pAppointment.Categories.Select(category => pCategoryManager.GetCategoryCache().ContainsKey(category) ? new ColoredCategory { Name = category, ColorIndex = (int)pCategoryManager.GetCategoryCache()[category].Color } : new ColoredCategory { Name = category }).ToList();
        }


        // ReminderTime is copied only when a reminder is set; otherwise it keeps its default.
        if (pAppointment.ReminderIsSet)
        {
            internalAppointment.Reminder = true;
            internalAppointment.ReminderTime = (int)pAppointment.ReminderMinutesBeforeStart;
        }

        // Resources go through ShouldExportAcl, which can drop the exporting account's own
        // mailbox. Required and optional attendees are kept whenever BuildAppointmentString
        // returns a non-empty string.
        foreach (Attendee resource in pAppointment.Resources)
        {
            string externalResource = BuildAppointmentString(resource);
            if (!string.IsNullOrEmpty(externalResource) && ShouldExportAcl(pConfig, resource, pExchangeService))
            {
                internalAppointment.AddResource(externalResource);
            }
        }
        foreach (Attendee toAttendee in pAppointment.RequiredAttendees)
        {
            string to = BuildAppointmentString(toAttendee);
            if (!string.IsNullOrEmpty(to))
            {
                internalAppointment.AddTo(to);
            }
        }
        foreach (Attendee toAttendee in pAppointment.OptionalAttendees)
        {
            string cc = BuildAppointmentString(toAttendee);
            if (!string.IsNullOrEmpty(cc))
            {
                internalAppointment.AddCc(cc);
            }
        }

        // Only these five statuses are mapped, and any other value leaves FreeBusyType and
        // ShowBusy at their defaults. Free and WorkingElsewhere are marked as not busy.
        switch (pAppointment.BusyStatus)
        {
            case BusyStatus.Busy:
                internalAppointment.FreeBusyType = FreeBusyType.Busy;
                internalAppointment.ShowBusy = true;
                break;
            case BusyStatus.Free:
                internalAppointment.FreeBusyType = FreeBusyType.Free;
                internalAppointment.ShowBusy = false;
                break;
            case BusyStatus.OutOfOffice:
                internalAppointment.FreeBusyType = FreeBusyType.OutOfOffice;
                internalAppointment.ShowBusy = true;
                break;
            case BusyStatus.Tentative:
                internalAppointment.FreeBusyType = FreeBusyType.Tentative;
                internalAppointment.ShowBusy = true;
                break;
            case BusyStatus.WorkingElsewhere:
                internalAppointment.FreeBusyType = FreeBusyType.WorkingElsewhere;
                internalAppointment.ShowBusy = false;
                break;
        }

        // The rule text is the start/end block from BuildICalStartEnd, then an "RRULE:" line built
        // from the pattern, then the range line if there is one, then lines for modified and
        // deleted occurrences. A Recurrence without a Pattern produces no rule.
        if (pAppointment.Recurrence != null && pAppointment.Recurrence.Pattern != null)
        {
            bool buildICalRule = false;

            // When no zone was resolved, the raw Exchange times go into the start/end block
            // without conversion.
            if (parsedStart == DateTime.MinValue)
            {
                parsedStart = internalAppointment.StartDate;
            }
            if (parsedEnd == DateTime.MinValue)
            {
                parsedEnd = internalAppointment.EndDate;
            }

            msLogger.Debug("Apppointment WinzoneID in recurrance block: " + internalAppointment.WindowsTzId);
            // WindowsTzId is passed even when it is empty, together with whichever start and end
            // were chosen above.
            var dtd = ICalHelper.BuildICalStartEnd(parsedStart, parsedEnd, internalAppointment.AllDay, internalAppointment.WindowsTzId);
            
            StringBuilder icalBuilder = new StringBuilder();
            icalBuilder.Append(dtd);

            var icalPattern = $"RRULE:{ExchangeICalHelper.BuildICalFromRecurrece(pAppointment.Recurrence.Pattern)}\n";
            if (icalPattern != null)
            {
                icalBuilder.Append(icalPattern);
                // The range is built from the item's own StartTime and all-day flag, not from the
                // converted start.
                var icalRange = ExchangeICalHelper.BuildRecurrenceRange(pAppointment.Recurrence.Range, pConfig, pAppointment.StartTime, pAppointment.IsAllDayEvent);
                if (icalRange != null)
                {
                    icalBuilder.AppendLine(icalRange);
                }
                buildICalRule = true;
            }

            // include mod and deleted dates in ical export
            if (buildICalRule && pAppointment.ModifiedOccurrences != null && pAppointment.ModifiedOccurrences.Count > 0)
            {
                icalBuilder.AppendLine(ExchangeICalHelper.GetModifiedRange(pAppointment));
            }
            if (buildICalRule && pAppointment.DeletedOccurrences != null && pAppointment.DeletedOccurrences.Count > 0)
            {
                icalBuilder.AppendLine(ExchangeICalHelper.GetDeletedRange(pAppointment));
            }

            if (buildICalRule)
            {
                // An item without a rule leaves RecurranceRule empty, and
                // ConvertRecurringAppointments later treats it as a single event.
                internalAppointment.RecurranceRule = icalBuilder.ToString();

                msLogger.Debug("Apppointment RecurranceRule" + internalAppointment.RecurranceRule);
            }
        }

        // Attachments are added once every other field on internalAppointment has been filled.
        AttachmentImportMessage.AddAttachments(pConfig, pAppointment, pExchangeService, pCategoryManager, pPrefix, internalAppointment);

        return internalAppointment;
    }
    
    /// <summary>
    /// Decides whether a resource attendee is kept. When the import target is not EWS, every
    /// resource is kept. Otherwise a resource without an address is dropped, as is the one matching
    /// the exporting account: the service's UserEmail for non-Basic credentials, or the
    /// impersonated PrimarySmtpAddress for Basic. The comparison ignores case.
    /// </summary>
    private static bool ShouldExportAcl(Configuration pConfiguration, Attendee pAttendee, ExchangeService pExchangeService)
    {
        if (pConfiguration.MigrationPlatformImport != MigrationPlatformImport.ExchangeEWS)
        {
            return true;
        }

        string emailAddress = pAttendee.Mailbox.EmailAddress;
        if (string.IsNullOrEmpty(emailAddress))
        {
            return false;
        }

        if (pConfiguration.ExchangeWsCredentialMethodExport != ExchangeCredentialMethod.Basic)
        {
            return !emailAddress.Equals(pExchangeService.UserEmail, StringComparison.OrdinalIgnoreCase);
        }

        return !emailAddress.Equals(pExchangeService.Service.ExchangeImpersonation.PrimarySmtpAddress, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Encodes an attendee as its address plus ":0" for Accept, ":1" for Decline or ":3" for
    /// Tentative; other responses add no suffix. The whole string is lower-cased, so a mixed-case
    /// address with Accept becomes the lower-case address followed by ":0". A null address gives an
    /// empty string, which callers skip.
    /// </summary>
    private static string BuildAppointmentString(Attendee pAttendee)
    {
        String sAppt = pAttendee.Mailbox.EmailAddress;
        if (sAppt != null)
        {
            switch (pAttendee.ResponseType)
            {
                case global::Independentsoft.Exchange.ResponseType.Accept:
                    sAppt += ":" + "0";
                    break;
                case global::Independentsoft.Exchange.ResponseType.Decline:
                    sAppt += ":" + "1";
                    break;
                case global::Independentsoft.Exchange.ResponseType.Tentative:
                    sAppt += ":" + "3";
                    break;
            }
            return sAppt.ToLowerInvariant();
        }
        return string.Empty;
    }

    /// <summary>
    /// Turns one InternalAppointment into Exchange items. With no rule text it returns a single
    /// item. When the rule yields recurrence patterns, it returns one item per pattern. When it
    /// yields none, it returns the base item plus one item for each repeat date from
    /// BuildRepeatsFromRdate that differs from the start.
    /// </summary>
    public static List<AppointmentConverter> ConvertRecurringAppointments(Configuration pConfig, InternalAppointment pAppointment, string pPrefix)
    {
        msLogger.Debug("pAppointment.Id : " + pAppointment.Id + "pAppointment.Title : " + pAppointment.Title);

        List<AppointmentConverter> result = new List<AppointmentConverter>();
        // Rule-derived items are numbered from 1 upward.
        int index = 1;

        if (!string.IsNullOrEmpty(pAppointment.RecurranceRule))
        {
            msLogger.Debug("RecurranceRule : " + pAppointment.RecurranceRule);

            var recurrences = ExchangeICalHelper.BuildRecurranceFromICal(pAppointment.StartDate, pAppointment.RecurranceRule);
            
            if (recurrences == null)
            {
                
                msLogger.Debug("recurrences is null");
                var recurrance = ToExchangeAppointment(pConfig, pAppointment, pPrefix, index++);
                result.Add(recurrance);

                var rDates = ExchangeICalHelper.BuildRepeatsFromRdate(pAppointment.RecurranceRule);

                if (rDates != null)
                {
                    msLogger.Debug($"{rDates.Count} from rdate");

                    // Each extra date keeps the original duration, so a 10:00–11:00 item with a
                    // repeat at 10:00 on another day produces a 10:00–11:00 item on that day. The
                    // loop overwrites the input's StartDate and EndDate, so after return they hold
                    // the last extra date used.
                    var span = pAppointment.EndDate - pAppointment.StartDate;

                    foreach (var rdate in rDates)
                    {
                        // A repeat equal to the current start is skipped.
                        if (!rdate.Equals(pAppointment.StartDate))
                        {

                            pAppointment.StartDate = rdate;
                            pAppointment.EndDate = pAppointment.StartDate + span;

                            recurrance = ToExchangeAppointment(pConfig, pAppointment, pPrefix, index++);
                            result.Add(recurrance);
                        }
                    }
                }
                
                return result;
            }
            else
            {
                msLogger.Debug($"{recurrences.Count} recurrent events found");

                foreach (var recurrence in recurrences)
                {
                    // Every pattern gets its own freshly built item with the same base fields;
                    // only the attached Recurrence differs between them.
                    var recEvent = ToExchangeAppointment(pConfig, pAppointment, pPrefix, index++);
                    try
                    {                            
                        // May move the pattern's first date by a day. timeShift is midnight minus
                        // the zone's base offset. For +02:00 it is 22:00, so a start at 22:30
                        // moves the range start one day later. For -05:00 it is 05:00, so a start
                        // at 04:00 moves it one day earlier. Only BaseUtcOffset is read, so the
                        // daylight offset plays no part.
                        var winTz = TimeZoneInfo.FindSystemTimeZoneById(pAppointment.WindowsTzId);
                        if (winTz.BaseUtcOffset > TimeSpan.Zero)
                        {
                            var timeShift = DateTime.UtcNow.Date.Subtract(winTz.BaseUtcOffset).TimeOfDay;
                            // the start of the event, in export TZ
                            var startTime = recEvent.GetAppointment().StartTime;
                            if (startTime.TimeOfDay >= timeShift)
                            {
                                // add a day to recurrence first occurance
                                var prop = recurrence.Range.GetType().GetProperty("StartDate");
                                // StartDate is reached by reflection on the range's runtime type;
                                // a range type without that property is left unchanged.
                                if (prop != null)
                                {
                                    var startDate = (DateTime)prop.GetValue(recurrence.Range, null);
                                    prop.SetValue(recurrence.Range, startDate.AddDays(1), null);
                                }
                            }
                        }
                        else if (winTz.BaseUtcOffset < TimeSpan.Zero)
                        {
                            var timeShift = DateTime.UtcNow.Date.Subtract(winTz.BaseUtcOffset).TimeOfDay;
                            // the start of the event, in export TZ
                            var startTime = recEvent.GetAppointment().StartTime;
                            if (startTime.TimeOfDay < timeShift)
                            {
                                // remove a day to recurrence first occurance
                                var prop = recurrence.Range.GetType().GetProperty("StartDate");
                                if (prop != null)
                                {
                                    var startDate = (DateTime)prop.GetValue(recurrence.Range, null);
                                    prop.SetValue(recurrence.Range, startDate.AddDays(-1), null);
                                }
                            }

                            // remove a day to the last occurance
                            if (recurrence.Range is EndDateRecurrenceRange endDateRange)
                            {
                                // For negative offsets an end-dated range always loses a day at
                                // its end, whatever the start time; other range types keep their
                                // end.
                                endDateRange.EndDate = endDateRange.EndDate.AddDays(-1);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A missing or unknown WindowsTzId makes FindSystemTimeZoneById throw. The
                        // error is traced and the pattern is attached unshifted.
                        msLogger.Trace(ex, "Offsetting recurrence range");
                    }
                    // The pattern is attached after the offset step, so any shift is carried into
                    // the item.
                    recEvent.GetAppointment().Recurrence = recurrence;
                    result.Add(recEvent);
                }

                return result;
            }                
        }

        // Items without rule text come back as a single item numbered 0.
        return new List<AppointmentConverter>() { ToExchangeAppointment(pConfig, pAppointment, pPrefix, 0) };
    }

    /// <summary>
    /// Builds one Exchange item from an InternalAppointment. Saved MAPI properties are restored or
    /// given defaults, and the organizer is added as an accepted required attendee. Then dates,
    /// body, reminder, attendees and free/busy are set. The input can be changed: when HangoutLink
    /// is set, its TextContent and HtmlContent are rewritten.
    /// </summary>
    public static AppointmentConverter ToExchangeAppointment(Configuration pConfig, InternalAppointment pAppointment, string pPrefix, int pCount)
    {
        // The Appointment is created with the tagged subject, so title "Review" with tag
        // "Imported" gives "Review - Imported"; with no tag, the title is used alone.
        AppointmentConverter externalAppointment = new AppointmentConverter(pAppointment.Id, pAppointment.MessageSize);

        externalAppointment.SetAppointment(new Appointment(pAppointment.Title + (!String.IsNullOrEmpty(pConfig.AppointmentSubjectTag) ? " - " + pConfig.AppointmentSubjectTag : String.Empty)));

        {
            var externalAppt = externalAppointment;


            // Rebuilds the State bits read in ToInternalAppointment: a meeting not owned by the
            // mailbox gives 0x03, and an owned plain appointment gives 0.
            var computedFlags = ((pAppointment.ExchangeIsMeeting ? 0x01 : 0x00)
                | (!pAppointment.IsOwner ? 0x02 : 0x00));
            externalAppt.GetAppointment().ExtendedProperties.Add(new ExtendedProperty(MapiPropertyCatalog.PropertyId33303, (long)computedFlags));

            // A source id is reused when present. Otherwise one is derived from CommonId and the
            // start date, so the same input always gives the same id. Both property paths receive
            // the same value.
            var cleanGlobalObject = String.IsNullOrEmpty(pAppointment.ExchangeCleanGlobalObjectId) ? CreateOutlookAppointmentId(pAppointment.CommonId, pAppointment.StartDate) : pAppointment.ExchangeCleanGlobalObjectId;
            externalAppt.GetAppointment().ExtendedProperties.Add(new ExtendedProperty() { PropertyPath = MapiPropertyCatalog.PropertyId3, Value = cleanGlobalObject });
            externalAppt.GetAppointment().ExtendedProperties.Add(new ExtendedProperty() { PropertyPath = MapiPropertyCatalog.PropertyId35, Value = cleanGlobalObject });
            if (pAppointment.ExchangeIsInvitesSent)
            {
                externalAppt.GetAppointment().ExtendedProperties.Add(new ExtendedProperty(MapiPropertyCatalog.PropertyId33321, true));
            }

            // A missing submit or delivery time defaults to the current UTC time, and missing
            // message flags default to 1.
            if (!String.IsNullOrEmpty(pAppointment.ExchangeClientSubmitTime))
            {
                externalAppt.GetAppointment().ExtendedProperties.Add(new ExtendedProperty(MapiPropertyTag.PR_CLIENT_SUBMIT_TIME) { Value = pAppointment.ExchangeClientSubmitTime });
            }
            else
            {
                externalAppt.GetAppointment().ExtendedProperties.Add(new ExtendedProperty(MapiPropertyTag.PR_CLIENT_SUBMIT_TIME, DateTime.UtcNow));
            }

            if (!String.IsNullOrEmpty(pAppointment.ExchangeMessageDeliveryTime))
            {
                externalAppt.GetAppointment().ExtendedProperties.Add(new ExtendedProperty(MapiPropertyTag.PR_MESSAGE_DELIVERY_TIME) { Value = pAppointment.ExchangeMessageDeliveryTime });
            }
            else
            {
                externalAppt.GetAppointment().ExtendedProperties.Add(new ExtendedProperty(MapiPropertyTag.PR_MESSAGE_DELIVERY_TIME, DateTime.UtcNow));
            }

            if (!String.IsNullOrEmpty(pAppointment.ExchangeMessageFlags))
            {
                externalAppt.GetAppointment().ExtendedProperties.Add(new ExtendedProperty(MapiPropertyTag.PR_MESSAGE_FLAGS) { Value = pAppointment.ExchangeMessageFlags });
            }
            else
            {
                externalAppt.GetAppointment().ExtendedProperties.Add(new ExtendedProperty(MapiPropertyTag.PR_MESSAGE_FLAGS, 1L));
            }

            // The organizer's address goes through domain replacement first; if that leaves it
            // empty, no organizer data is written.
            var email = pAppointment.FromAddress;
            DomainReplacer.ReplaceDomainAddreses(ref email, DomainReplacementType.Email, pConfig, null);

            if (!String.IsNullOrEmpty(email))
            {
                var name = String.IsNullOrEmpty(pAppointment.FromName) ? email : pAppointment.FromName;

                // The organizer is added to RequiredAttendees with Accept, before the to-list
                // entries appended further down.
                externalAppt.GetAppointment().RequiredAttendees.Add(new Independentsoft.Exchange.Attendee(email, String.IsNullOrEmpty(pAppointment.FromName) ? email : pAppointment.FromName, ResponseType.Accept));

                string exAbPrefix = StringTable.xp(1968672685);
                string ex500Type = StringTable.xp(1968671806);
                string ex500Prefix = StringTable.xp(1968672746);
                // x500dn concatenates the first two string-table values, then the hex forms of the
                // name, the third value and the address. That hex is turned into bytes and
                // Base64-encoded, so the order of the parts matters.
                string x500dn = Convert.ToBase64String(mireza.Common.StringUtil.HexStringToByteArray(string.Format("{0}{1}{2}{3}{4}", exAbPrefix, ex500Type, mireza.Common.StringUtil.ConvertToHex(name, 4), mireza.Common.StringUtil.ConvertToHex(ex500Prefix, 4), mireza.Common.StringUtil.ConvertToHex(email, 4))));

                // Each value is written under two property paths: the third string-table value,
                // the address, the name and the encoded entry each go to a pair of paths.
                externalAppt.GetAppointment().ExtendedProperties.Add(new ExtendedProperty() { PropertyPath = MapiPropertyCatalog.PropertyTag3102, Value = ex500Prefix });
                externalAppt.GetAppointment().ExtendedProperties.Add(new ExtendedProperty() { PropertyPath = MapiPropertyCatalog.PropertyTag100, Value = ex500Prefix });
                externalAppt.GetAppointment().ExtendedProperties.Add(new ExtendedProperty() { PropertyPath = MapiPropertyCatalog.PropertyTag3103, Value = email });
                externalAppt.GetAppointment().ExtendedProperties.Add(new ExtendedProperty() { PropertyPath = MapiPropertyCatalog.PropertyTag101, Value = email });
                externalAppt.GetAppointment().ExtendedProperties.Add(new ExtendedProperty() { PropertyPath = MapiPropertyCatalog.PropertyTag66, Value = name });
                externalAppt.GetAppointment().ExtendedProperties.Add(new ExtendedProperty() { PropertyPath = MapiPropertyCatalog.cnt, Value = name });
                externalAppt.GetAppointment().ExtendedProperties.Add(new ExtendedProperty() { PropertyPath = MapiPropertyCatalog.PropertyTag65, Value = x500dn });
                externalAppt.GetAppointment().ExtendedProperties.Add(new ExtendedProperty() { PropertyPath = MapiPropertyCatalog.PropertyTag3097, Value = x500dn });
            }

            // Set dates
            if (pAppointment.AllDay)
            {
                // All-day dates at exactly midnight go through GetAllDayDate for conversion to
                // UTC; any other time of day passes through unchanged.
                externalAppt.GetAppointment().StartTime = GetAllDayDate(pAppointment.StartDate, pAppointment, pPrefix);
                externalAppt.GetAppointment().EndTime = GetAllDayDate(pAppointment.EndDate, pAppointment, pPrefix);
            }
            else
            {
                externalAppt.GetAppointment().StartTime = pAppointment.StartDate;
                externalAppt.GetAppointment().EndTime = pAppointment.EndDate;
            }

            // Categories
            externalAppt.GetAppointment().Categories.AddAll(pAppointment.Categories.Select(o => o.Name));

            // If hangout link, add to html content.
            if (!String.IsNullOrEmpty(pAppointment.HangoutLink))
            {
                // The link is appended to the plain text, which is wrapped in a div when it
                // exists. The result replaces HtmlContent, so any earlier HTML body is dropped and
                // the item is sent as HTML.
                var hangoutLink = String.Format("<a href=\"{0}\" target=_blank\">{0}", pAppointment.HangoutLink);
                if (pAppointment.TextContent == null)
                {
                    pAppointment.TextContent = String.Empty;
                } else
                {
                    pAppointment.TextContent = "<div>" + pAppointment.TextContent + "</div>";
                }
                pAppointment.TextContent += (hangoutLink);
                pAppointment.HtmlContent = pAppointment.TextContent;
            }

            // HTML takes precedence over plain text; with neither, no Body is set.
            if (!String.IsNullOrEmpty(pAppointment.HtmlContent))
            {
                externalAppt.GetAppointment().Body = new Body(pAppointment.HtmlContent, BodyType.Html);
            }
            else if (!String.IsNullOrEmpty(pAppointment.TextContent))
            {
                externalAppt.GetAppointment().Body = new Body(pAppointment.TextContent, BodyType.Plain);
            }

            externalAppt.GetAppointment().Location = pAppointment.Location;
            // DisplayName repeats the tagged subject given to the constructor above.
            externalAppt.GetAppointment().DisplayName = pAppointment.Title + (!String.IsNullOrEmpty(pConfig.AppointmentSubjectTag) ? " - " + pConfig.AppointmentSubjectTag : String.Empty);
            externalAppt.GetAppointment().IsAllDayEvent = pAppointment.AllDay;
            externalAppt.GetAppointment().Sensitivity = pAppointment.Private ? Sensitivity.Private : Sensitivity.Normal;

            if (pAppointment.Reminder)
            {
                externalAppt.GetAppointment().ReminderIsSet = true;
                // A negative ReminderTime leaves the library's default minutes, and larger values
                // are capped at 2629800.
                if (pAppointment.ReminderTime >= 0)
                {
                    externalAppt.GetAppointment().ReminderMinutesBeforeStart = Math.Min(2629800, pAppointment.ReminderTime);
                }
            }

            // Each stored "address" or "address:code" string is parsed back into an attendee. The
            // to-list feeds RequiredAttendees, the cc-list OptionalAttendees and the resource list
            // Resources.
            foreach (string to in pAppointment.ToList)
            {
                GetResponseInvitation(pConfig, to, externalAppt.GetAppointment().RequiredAttendees);
            }
            foreach (string cc in pAppointment.CcList)
            {
                GetResponseInvitation(pConfig, cc, externalAppt.GetAppointment().OptionalAttendees);
            }

            var resourceListLength = pAppointment.ResourceList.Count;
            for (int i = 0; i < resourceListLength; i++)
            {
                GetResponseInvitation(pConfig, pAppointment.ResourceList[i], externalAppt.GetAppointment().Resources);
            }

            // Both the current and the legacy status are set together for each mapped value;
            // unmapped values leave both unset.
            switch (pAppointment.FreeBusyType)
            {
                case FreeBusyType.Busy:
                    externalAppt.GetAppointment().BusyStatus = BusyStatus.Busy;
                    externalAppt.GetAppointment().LegacyFreeBusyStatus = LegacyFreeBusy.Busy;
                    break;
                case FreeBusyType.Free:
                    externalAppt.GetAppointment().BusyStatus = BusyStatus.Free;
                    externalAppt.GetAppointment().LegacyFreeBusyStatus = LegacyFreeBusy.Free;
                    break;
                case FreeBusyType.OutOfOffice:
                    externalAppt.GetAppointment().BusyStatus = BusyStatus.OutOfOffice;
                    externalAppt.GetAppointment().LegacyFreeBusyStatus = LegacyFreeBusy.OutOfOffice;
                    break;
                case FreeBusyType.Tentative:
                    externalAppt.GetAppointment().BusyStatus = BusyStatus.Tentative;
                    externalAppt.GetAppointment().LegacyFreeBusyStatus = LegacyFreeBusy.Tentative;
                    break;
                case FreeBusyType.WorkingElsewhere:
                    externalAppt.GetAppointment().BusyStatus = BusyStatus.WorkingElsewhere;
                    externalAppt.GetAppointment().LegacyFreeBusyStatus = LegacyFreeBusy.WorkingElsewhere;
                    break;
            }

            // A named "ContentMD5" property carries the value GetTagOrMd5 returns for the internal
            // Id.
            var tagPropname = new PropertyName("ContentMD5");
            externalAppt.GetAppointment().ExtendedProperties.Add(new ExtendedProperty(tagPropname, mireza.Common.StringUtil.GetTagOrMd5(pAppointment.Id)));

        }

        return externalAppointment;
    }

    /// <summary>
    /// A date with any time of day is returned unchanged. A midnight date is converted with the UTC
    /// id as the other zone, using WindowsTzId if set, else the Windows name OlsonMap gives for
    /// TzId, else pPrefix as the zone name.
    /// </summary>
    private static DateTime GetAllDayDate(DateTime pDate, InternalAppointment pAppointment, string pPrefix)
    {
        if (pDate.TimeOfDay.Ticks != 0)
        {
            return pDate;
        }

        string windowsTimeZone = null;
        if (!String.IsNullOrEmpty(pAppointment.WindowsTzId))
        {
            windowsTimeZone = pAppointment.WindowsTzId;
        }
        else if (!String.IsNullOrEmpty(pAppointment.TzId) && TimeZoneUtil.OlsonMap.ContainsKey(pAppointment.TzId))
        {
            windowsTimeZone = TimeZoneUtil.OlsonMap[pAppointment.TzId].WindowsName;
        }

        if (windowsTimeZone == null)
        {
            windowsTimeZone = pPrefix;
        }

        if (windowsTimeZone != null)
        {
            return DateTimeUtility.ConvertTimeBySystem(pDate, windowsTimeZone, TimeZoneInfo.Utc.Id);
        }
        return pDate;
    }

    /// <summary>
    /// Builds a clean global object id from the common id and the start date
    /// </summary>
    private static string CreateOutlookAppointmentId(string pUid, DateTime pStartDate)
    {
        // The hex text is a fixed header, then the hex of BitConverter's bytes for the start
        // date's ticks after subtracting 1600 years, then fixed zero padding, then the upper-case
        // MD5 hex of the id. The whole text becomes bytes and then Base64, so equal ids and start
        // dates give equal results.
        StringBuilder x = new StringBuilder("040000008200E00074C5B7101A82E0080000000000000000000000000000000012000000");
        x.Append(mireza.Common.StringUtil.ToHexString(BitConverter.GetBytes(pStartDate.AddYears(-1600).Ticks)));
        x.Append("000000000000000000000000000000");
        x.Append(mireza.Common.StringUtil.MD5(pUid, false).ToUpperInvariant());

        return Convert.ToBase64String(mireza.Common.StringUtil.HexStringToByteArray(x.ToString()));
    }

    /// <summary>
    /// Parses one "address" or "address:code" string and appends an Attendee to pList. A plain
    /// address gets NoResponseReceived, or Accept when ForceAppointmentAcceptance is on. A string
    /// with more than one colon adds nothing, and neither does an address emptied by domain
    /// replacement.
    /// </summary>
    private static void GetResponseInvitation(Configuration pConfig, string pString, IList<Attendee> pList)
    {
        ResponseType responseType = ResponseType.NoResponseReceived;
        string[] tempStringArr = pString.Split(':');

        if (tempStringArr.Length == 1)
        {
            DomainReplacer.ReplaceDomainAddreses(ref pString, DomainReplacementType.Email, pConfig, null);

            if (pConfig.ForceAppointmentAcceptance)
            {
                responseType = ResponseType.Accept;
            }

            if (!string.IsNullOrEmpty(pString))
            {
                pList.Add(new Attendee(pString, responseType));
            }
        }
        else if (tempStringArr.Length == 2)
        {
            string email = tempStringArr[0];
            DomainReplacer.ReplaceDomainAddreses(ref email, DomainReplacementType.Email, pConfig, null);

            int resp;
            // Only codes 0 to 3 are compared with the accepted, declined and tentative response
            // values. A code matching none of them, an out-of-range code or a non-number leaves
            // NoResponseReceived, and ForceAppointmentAcceptance is not applied here.
            if (int.TryParse(tempStringArr[1], out resp) && 0 <= resp && resp <= 3)
            {
                if (resp == (int)GoogleResponseType.accepted)
                {
                    responseType = Independentsoft.Exchange.ResponseType.Accept;
                }
                else if (resp == (int)GoogleResponseType.declined)
                {
                    responseType = Independentsoft.Exchange.ResponseType.Decline;
                }
                else if (resp == (int)GoogleResponseType.tentative)
                {
                    responseType = Independentsoft.Exchange.ResponseType.Tentative;
                }
            }

            if (!string.IsNullOrEmpty(email))
            {
                pList.Add(new Attendee(email, responseType));
            }
        }
    }
}
