/*
 * Turns Notes calendar documents into InternalAppointment objects for import, with one path for
 * mailbox calendar entries and one for resource reservations. CreateAppointment reads the
 * document's items through NoteFieldReader and drops entries outside the configured date range, or
 * repeat-1 entries that are cancel or reject notices. It then fills in title, sender, attendees,
 * busy state, reminder, categories, dates, time zone and attachments. Attendee addresses get their
 * response codes from a map that GetTypeAndResponseStatus builds once per document from its
 * response children; AddressListToInternalAppointment consults this map while routing each address
 * list to the To, resource or Cc collection. BuildDocumentKey supplies the per-user key that
 * callers use as the appointment id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using mireza.Common;
using mireza.Migration.Core;
using Domino;
using NLog;
namespace mireza.Migration.Notes;

/// <summary>
/// Implementation specific functions that are utilized by the appointment
/// migration routines.
/// </summary>
internal sealed class AppointmentBuilder : AppointmentImporterBase
{
    /// <summary>
    /// Shared by every static builder method; at trace level it also triggers a full item dump of
    /// each document and of each accepted response.
    /// </summary>
    private static readonly Logger Logger = LogManager.GetLogger(Constants.LogAppointment);

    public AppointmentBuilder()
    {
    }

    /// <summary>
    /// Combines the document's universal id with the user id through Constants.AppointmentIdFormat,
    /// so the same document yields a different key for each user whose mailbox is migrated. Any
    /// exception while reading the id or formatting is swallowed and turns into a null key, which
    /// is returned to the caller as is.
    /// </summary>
    public static string BuildDocumentKey(NotesDocument note, string userId)
    {
        var ret = null as string;

        try
        {
            ret = string.Format(Constants.AppointmentIdFormat,
                note.UniversalID,
                userId);
        }
        catch
        {
            ret = null;
        }

        return ret;
    }

    /// <summary>
    /// Returns null when the entry is filtered out: a start date out of range, a repeat-1 entry
    /// that is a cancel or reject notice, or, under legacy sync options, an author whose ownership
    /// check fails. parentId becomes the appointment Id and userId the owning user.
    /// </summary>
    public static InternalAppointment CreateAppointment(Configuration config, NotesSession session
        , NotesDocument note, UserStatistics usrStats, string parentId, string userId)
    {
        if (Logger.IsTraceEnabled)
            NoteFieldReader.DumpDocument(config, note, Constants.AppointmentDebugLogFormName);

        var title = NoteFieldReader.GetItem(note, Constants.AppointmentSubject);
        var startDate = NoteFieldReader.GetItemDatetime(note, Constants.AppointmentStartDate);
        // Only the subject and start date are needed for the range check, so it runs before the
        // remaining items are read and before any attendee resolution.
        if (!AppointmentFilter.CheckAppointmentDateIsInRange(config, parentId, title, string.Empty, startDate))
            return null;

        var repeat = NoteFieldReader.GetItemInt(note, Constants.AppointmentRepeat);
        var sentTo = NoteFieldReader.GetItem(note, Constants.AppointmentSentTo);
        var endDate = NoteFieldReader.GetItemDatetime(note, Constants.AppointmentEndDate);
        var uid = NoteFieldReader.GetItem(note, Constants.AppointmentImportUid);

        Logger.Debug("V1 Calendar entry: {0} who {1} Start date {2} End date {3}"
            , title
            , sentTo
            , startDate
            , endDate
            );

        // For entries whose repeat item is 1, the sentTo item decides acceptance: an empty value
        // or any of the three meeting-action or cancel markers rejects the entry outright. Entries
        // with other repeat values skip this check.
        if (repeat == 1)
        {
            if (string.IsNullOrEmpty(sentTo)
                || sentTo.Contains(Constants.AppointmentMeetingActionMarker)
                || sentTo.Contains(Constants.AppointmentActionCancelMarker)
                || sentTo.Contains(Constants.AppointmentActionCancelledMarker))
            {
                Logger.Debug("rejecting appointment because it is a cancel or reject.");
                return null;
            }
        }

        // Without an import uid item the Notes universal id is used instead, so CommonId is always
        // derived from some identifier. The uid feeds only CommonId, while Id keeps the per-user
        // key passed in as parentId.
        if (string.IsNullOrEmpty(uid))
        {
            uid = note.UniversalID;
        }

        var retVal = new InternalAppointment(config, userId);
        retVal.Id = parentId;
        retVal.UserId = userId;
        retVal.CalendarName = InternalCalendar.MAIN_CALENDAR;
        retVal.CommonId = InternalAppointment.GetCommonId(config, uid);

        // Title and location are assigned only when non-empty, but the body text is assigned even
        // when it is empty.
        if (!string.IsNullOrEmpty(title))
            retVal.Title = title;

        var location = NoteFieldReader.GetItem(note, Constants.AppointmentLocation);
        if (!string.IsNullOrEmpty(location))
            retVal.Location = location;

        var updatedData = NoteFieldReader.GetItem(note, Constants.AppointmentBody);
        retVal.TextContent = updatedData;

        var author1 = NoteFieldReader.GetItem(note, Constants.AppointmentAuthor);
        if (!string.IsNullOrEmpty(author1))
        {
            // The author is looked up first in the configuration and then in UserCache. If neither
            // finds a user, ownership is left untouched and only the sender address is resolved.
            var userConfig = config.LocateUserFromObjectRef(author1, true);
            if (userConfig == null)
                userConfig = UserCache.LocateUserFromObjectRef(author1, true);
            if (userConfig != null)
            {
                // Under legacy sync options a failed ownership check discards the whole
                // appointment by returning null; otherwise the ownership result only sets IsOwner,
                // and the appointment is kept either way.
                if (config.LegacySyncEventOptions)
                {
                    if (!ItemExporterBase.AllowOwnerMigration(config, userConfig.ImportName, userId, userId, true))
                        return null;
                }
                else
                {
                    retVal.IsOwner = ItemExporterBase.IsAppointmentOwner(userConfig.ImportName, userId);
                }
            }

            // The author is resolved to addresses independently of the user lookup; only the first
            // resolved address becomes FromAddress, and an empty result leaves it unset.
            var addr = NotesMailImporter.ResolveRecipientList(config, session, author1, config.NotesNameResolutionAppointments);
            if (addr.Count > 0)
                retVal.FromAddress = addr[0].Value;
        }

        // Compute the attendee type and response time of each attendee
        var attendeeTypeLookup = GetTypeAndResponseStatus(config, session, note, userId);
        // The map is keyed by resolved address and is built before any list is processed, because
        // every address list below is matched against it; this loop only logs its contents.
        foreach (var key in attendeeTypeLookup.Keys)
        {
            Logger.Debug("Attendee {0} AttendeeType {1} ResponseTime {2}"
                , key
                , attendeeTypeLookup[key].AttendeeType()
                , attendeeTypeLookup[key].ResponseTime_Millis()
                );
        }
        Logger.Debug("Now start adding entries");

        // The attendee, optional, required and FYI lists all go to the To list through AddTo. When
        // an address has a recorded response, its attendee type is appended after Parser.PipeChar,
        // so an address with type 0 is added as the address, the separator and 0.
        AddressListToInternalAppointment(
            config, session, retVal, NoteFieldReader.GetItemJoined(note, Constants.AppointmentAttendees), attendeeTypeLookup, retVal.AddTo);
        Logger.Debug("Now start adding entries completed");
        AddressListToInternalAppointment(
            config, session, retVal, NoteFieldReader.GetItemJoined(note, Constants.AppointmentOptionalAttendees), attendeeTypeLookup, retVal.AddTo);
        Logger.Debug("Now start adding Optional entries completed");
        AddressListToInternalAppointment(
            config, session, retVal, NoteFieldReader.GetItemJoined(note, Constants.AppointmentRequiredAttendees), attendeeTypeLookup, retVal.AddTo);
        Logger.Debug("Now start adding Required entries completed");
        AddressListToInternalAppointment(
            config, session, retVal, NoteFieldReader.GetItemJoined(note, Constants.AppointmentFYIAttendees), attendeeTypeLookup, retVal.AddTo);
        Logger.Debug("Now start adding FYI entries completed");

        // Resources and rooms both go through AddResource, with the same response-type suffix
        // rule.
        AddressListToInternalAppointment(
            config, session, retVal, NoteFieldReader.GetItemJoined(note, Constants.AppointmentResources), attendeeTypeLookup, retVal.AddResource);
        Logger.Debug("Now start adding Resources entries completed");
        AddressListToInternalAppointment(
            config, session, retVal, NoteFieldReader.GetItemJoined(note, Constants.AppointmentRooms), attendeeTypeLookup, retVal.AddResource);
        Logger.Debug("List TO completed : " + StringUtil.GetListString(retVal.ToList));
        Logger.Debug("Now start adding Rooms entries completed");

        // CopyTo, BlindCopyTo, the standard To recipient item and the receipts recipient item all
        // end up in CcList through AddCc.
        AddressListToInternalAppointment(
            config, session, retVal, NoteFieldReader.GetItemJoined(note, Constants.AppointmentCopyTo), attendeeTypeLookup, retVal.AddCc);
        Logger.Debug("Now start adding CopyTo entries completed");
        AddressListToInternalAppointment(
            config, session, retVal, NoteFieldReader.GetItemJoined(note, Constants.AppointmentBlindCopyTo), attendeeTypeLookup, retVal.AddCc);
        Logger.Debug("Now start adding BlindCopyTo entries completed");
        AddressListToInternalAppointment(
            config, session, retVal, NoteFieldReader.GetItemJoined(note, Constants.StandardToRecipient), attendeeTypeLookup, retVal.AddCc);
        Logger.Debug("Now start adding sysToRecipient entries completed");
        AddressListToInternalAppointment(
            config, session, retVal, NoteFieldReader.GetItemJoined(note, Constants.AppointmentReceiptsRecipient), attendeeTypeLookup, retVal.AddCc);

        Logger.Debug("List CC completed : " + StringUtil.GetListString(retVal.CcList));

        // Appointment type 1 or 2 marks the entry all-day; the type is also consulted below for
        // busy state and date padding.
        var appointmentType = NoteFieldReader.GetItemInt(note, Constants.AppointmentType);
        if (appointmentType == 2 || appointmentType == 1)
            retVal.AllDay = true;

        // int.MinValue is treated as an absent busy item. When the item is present, only value 1
        // means busy; 2 and every other value map to free.
        int showBusy = NoteFieldReader.GetItemInt(note, Constants.AppointmentShowBusy);
        if (showBusy != int.MinValue)
        {
            switch (showBusy)
            {
                case 1:
                    retVal.ShowBusy = true;
                    retVal.FreeBusyType = FreeBusyType.Busy;
                    break;
                case 2:
                    retVal.ShowBusy = false;
                    retVal.FreeBusyType = FreeBusyType.Free;
                    break;
                default:
                    retVal.ShowBusy = false;
                    retVal.FreeBusyType = FreeBusyType.Free;
                    break;
            }
        }
        else
        {
            // With no busy item, types 1 and 4 get FreeBusyType.None instead of Free, and every
            // other type value defaults to busy.
            if (appointmentType == 1 || appointmentType == 4)
            {
                retVal.ShowBusy = false;
                retVal.FreeBusyType = FreeBusyType.None;
            }
            else
            {
                retVal.ShowBusy = true;
                retVal.FreeBusyType = FreeBusyType.Busy;
            }
        }

        {
            var alarm = NoteFieldReader.GetItemInt(note, Constants.AppointmentAlarm);
            var reminder = NoteFieldReader.GetItemInt(note, Constants.AppointmentReminder);
            // A reminder is set only when the alarm item is exactly 1. The reminder item is
            // negated into ReminderTime, so a stored 15 becomes -15; an int.MinValue reminder
            // leaves ReminderTime untouched while Reminder is still true.
            if (alarm == 1)
            {
                retVal.Reminder = true;
                if (reminder != int.MinValue)
                    retVal.ReminderTime = -reminder;
            }

            // Empty category strings are skipped; each remaining one becomes a ColoredCategory
            // carrying only its name.
            var categories = NoteFieldReader.GetItemList(note, Constants.AppointmentCategories);
            foreach (var category in categories)
            {
                if (!string.IsNullOrEmpty(category))
                {
                    retVal.Categories.Add(new ColoredCategory { Name = category });
                }
            }

            // An end before the start is replaced by start plus 15 minutes; for example, start
            // 10:00 and end 09:00 give an end of 10:15.
            if (startDate > endDate)
            {
                endDate = startDate.AddMinutes(15);
            }

            // For every type except 2, a zero-length entry is stretched to 15 minutes, so 09:00 to
            // 09:00 becomes 09:00 to 09:15. Type 2 keeps an equal start and end here because the
            // all-day step below widens it.
            if (appointmentType != 2) // all day event handling
            {
                if (startDate == endDate)
                {
                    endDate = endDate.AddMinutes(15);
                }
            }

            retVal.StartDate = startDate;
            retVal.EndDate = endDate;

            // All-day entries are snapped to whole days: the start drops to midnight and the end
            // becomes midnight after the end day. For example, start 10:00 and end 11:00 on day D
            // become midnight of D to midnight of D+1.
            if (retVal.AllDay)
            {
                retVal.StartDate = retVal.StartDate.Date;
                retVal.EndDate = retVal.EndDate.Date.AddDays(1.0);
            }

            var classType = NoteFieldReader.GetItemInt(note, Constants.AppointmentClassification);

            // Only classification value 1 sets Private; other values leave it as it is.
            if (classType == 1)
            {
                retVal.Private = true;
            }

            var time_zone = NoteFieldReader.GetItem(note, Constants.AppointmentTimeZone);
            // A null detail leaves both WindowsTzId and TzId unset.
            var tzDetail = GetTimeZoneDetail(time_zone, userId);
            if (tzDetail != null)
            {
                retVal.WindowsTzId = tzDetail.WindowsName;
                retVal.TzId = tzDetail.OlsonId;
            }

            // GET # Attachments
            GetAttachments(config, note, retVal, userId);

            Logger.Debug("Found appointment showBusy : {0} alarm : {1} reminder : {2} repeat : {3} class : {4} time-zone : {5} # attachments {6}",
                showBusy, alarm, reminder, appointmentType, classType, time_zone, retVal.Attachments.Count);

            // Repeat-1 entries that passed the earlier sentTo check are handed to
            // PrepareShareAppointment, together with the time zone detail (which may be null) and
            // the result of config.IsExchangeWsImport(). The same object is returned in both
            // branches.
            if (repeat == 1)
            {
                // transform appointment into share request ...!
                Logger.Debug("Reminder as Appointment - migrating as mail.");
                PrepareShareAppointment(retVal, note, tzDetail, userId, config.IsExchangeWsImport());
                return retVal;
            }

            return retVal;
        }
    }

    /// <summary>
    /// Builds an appointment from a resource reservation document for the given user. The
    /// OnBehalfOf item must map to a user configuration whose ImportName equals this user's,
    /// compared case-insensitively, otherwise the document is skipped. A wholly unmapped OnBehalfOf
    /// throws ExportStopException unless NotesIgnoreResourceAppointmentsWithoutConfig is set. There
    /// is no attendee, reminder, category, privacy or all-day handling, and CommonId always comes
    /// from the universal id.
    /// </summary>
    public static InternalAppointment CreateResourceAppointment(Configuration config, NotesSession session
        , NotesDocument note, UserStatistics usrStats, string parentId, UserConfiguration user)
    {
        if (Logger.IsTraceEnabled)
            NoteFieldReader.DumpDocument(config, note, Constants.AppointmentDebugLogFormName);

        var userId = user.ImportName;
        var sentFor = NoteFieldReader.GetItem(note, Constants.AppointmentOnBehalfOf);

        var on_behalf_user_config = config.LocateUserFromObjectRef(sentFor, true);
        if (on_behalf_user_config == null)
            on_behalf_user_config = UserCache.LocateUserFromObjectRef(sentFor, true);
        if (on_behalf_user_config == null)
        {
            if (config.NotesIgnoreResourceAppointmentsWithoutConfig)
            {
                Logger.Debug("No user config found for " + sentFor + " - ignoring resource appointment.");
                return null;
            }

            throw new ExportStopException("In V2 Calendar entry : did not find migration settings for user for OnBehalfOf");
        }

        if (!on_behalf_user_config.ImportName.Equals(userId, StringComparison.InvariantCultureIgnoreCase))
        {
            Logger.Debug("Import name does not match for " + sentFor + " - ignoring resource appointment.");
            return null;
        }

        var startDate = NoteFieldReader.GetItemDatetime(note, Constants.AppointmentStartDate);

        // The title comes from the PostFormTitle item rather than the subject item used for
        // mailbox entries, and the date range check happens only after the user match.
        var title = NoteFieldReader.GetItem(note, Constants.PostFormTitle);
        if (!AppointmentFilter.CheckAppointmentDateIsInRange(config, parentId, title, string.Empty, startDate))
        {
            return null;
        }

        var endDate = NoteFieldReader.GetItemDatetime(note, Constants.AppointmentEndDate);
        Logger.Debug(string.Format("V2 Calendar entry: {0} Start date {1} endDate {2}", title, startDate, endDate));

        var retVal = new InternalAppointment(config, userId);
        retVal.Id = parentId;
        retVal.UserId = userId;
        retVal.CalendarName = InternalCalendar.MAIN_CALENDAR;
        retVal.CommonId = InternalAppointment.GetCommonId(config, note.UniversalID);

        if (!string.IsNullOrEmpty(title))
            retVal.Title = title;

        var location = NoteFieldReader.GetItem(note, Constants.AppointmentLocation);
        if (!string.IsNullOrEmpty(location))
            retVal.Location = location;

        // The sender is taken from AppointmentSender here, and the first resolved address becomes
        // FromAddress.
        var authorName = NoteFieldReader.GetItem(note, Constants.AppointmentSender);
        if (!string.IsNullOrEmpty(authorName))
        {
            var addr = NotesMailImporter.ResolveRecipientList(config, session, authorName, config.NotesNameResolutionAppointments);
            if (addr.Count > 0)
                retVal.FromAddress = addr[0].Value;
        }

        // This is the same padding as for mailbox entries, but with no type exception: a reversed
        // or zero-length range always ends 15 minutes after the start.
        if (startDate > endDate)
        {
            endDate = startDate.AddMinutes(15);
        }

        if (startDate == endDate)
        {
            endDate = endDate.AddMinutes(15);
        }

        retVal.StartDate = startDate;
        retVal.EndDate = endDate;

        var time_zone = NoteFieldReader.GetItem(note, Constants.AppointmentTimeZone);
        var tzDetail = GetTimeZoneDetail(time_zone, userId);
        if (tzDetail != null)
        {
            retVal.WindowsTzId = tzDetail.WindowsName;
            retVal.TzId = tzDetail.OlsonId;
        }

        // GET # Attachments
        GetAttachments(config, note, retVal, userId);

        // handle busy parsing v2
        int showBusy = NoteFieldReader.GetItemInt(note, Constants.AppointmentShowBusy);
        // A missing busy item counts as busy here, whereas mailbox entries fall back on the
        // appointment type; any value other than 1 means free.
        if (showBusy == int.MinValue || showBusy == 1)
        {
            retVal.ShowBusy = true;
            retVal.FreeBusyType = FreeBusyType.Busy;
        }
        else
        {
            retVal.ShowBusy = false;
            retVal.FreeBusyType = FreeBusyType.Free;
        }

        return retVal;
    }

    /// <summary>
    /// Walks the response documents attached to the appointment and returns a map from resolved
    /// author address to the latest response's attendee type and posted time. Any exception ends
    /// the walk with a warning and the entries gathered so far are still returned, so callers may
    /// get a partial or empty map but never null.
    /// </summary>
    private static Dictionary<String, ResponseInfo> GetTypeAndResponseStatus(
        Configuration sys, NotesSession session, NotesDocument doc, String userId)
    {
        Dictionary<string, ResponseInfo> responsesByAddress = new Dictionary<string, ResponseInfo>();
        try
        {
            NotesDocument responseDoc;

            NotesDocumentCollection responses = doc.Responses;
            if (responses.Count > 0)
            {
                // When the delegated meeting flag is 1, only responses whose start-time item is 1
                // are counted; otherwise every response of the matching form counts.
                bool includeDelegates =
                   NoteFieldReader.GetItemInt(doc, Constants.DelegatedMeetingRequest) == 1;
                Logger.Debug(string.Format(
                    "Checking for responses {0} Include delegates {1}", responses.Count, includeDelegates));

                responseDoc = responses.GetFirstDocument();
                while (responseDoc != null)
                {
                    string form = NoteFieldReader.GetItem(responseDoc, Constants.AppointmentForm);
                    DateTime startDate = NoteFieldReader.GetItemDatetime(responseDoc, Constants.ResponseStartDate);
                    DateTime endDate = NoteFieldReader.GetItemDatetime(responseDoc, Constants.ResponseEndDate);
                    int startDateTime = NoteFieldReader.GetItemInt(responseDoc, Constants.ResponseStartTime);

                    bool startHasTime = startDateTime == 1;

                    Logger.Debug(string.Format(
                        "Reading {0} Start date {1} End {2} startHasTime {3}", form,
                        startDate, endDate, startDateTime));

                    // Only child documents whose form matches the response type are used; others
                    // are stepped over without effect on the map.
                    if (form.Equals(Constants.AppointmentTypeResponse,
                        StringComparison.InvariantCultureIgnoreCase)
                        && (!includeDelegates || startHasTime))
                    {
                        if (Logger.IsTraceEnabled)
                            NoteFieldReader.DumpDocument(sys, responseDoc, Constants.ResponseDebugLogFormName);

                        String sentTo = NoteFieldReader.GetItem(responseDoc, Constants.AppointmentAuthor);
                        String sentBy = NoteFieldReader.GetItem(responseDoc, Constants.AppointmentPrincipal);
                        DateTime postedDate = NoteFieldReader.GetItemDatetime(responseDoc, Constants.AppointmentPostedDate);

                        Logger.Debug("Found response sentTo " + sentTo + " sentBy " + sentBy);

                        // Both the author and principal items must be present. The map key is the
                        // resolved author, while the attendee type is computed from the principal
                        // value through GetTimeContextV1.
                        if (!string.IsNullOrEmpty(sentTo) && !string.IsNullOrEmpty(sentBy))
                        {
                            NameValueStringPair sentByResolved = NotesMailImporter.ResolveNameEntry(
                                sys, session, sentTo, sys.NotesNameResolutionAppointments);

                            // Unresolvable authors are ignored. For an address already in the map,
                            // a later posted date replaces the stored entry and an equal or
                            // earlier one is dropped, so the most recent response wins.
                            if (!string.IsNullOrEmpty(sentByResolved.Value))
                            {
                                int time_response = GetTimeContextV1(sentBy);
                                if (responsesByAddress.ContainsKey(sentByResolved.Value))
                                {
                                    if (postedDate > responsesByAddress[sentByResolved.Value].ResponseTime_Millis())
                                    {
                                        var detail = new ResponseInfo();
                                        detail.SetAttendeeType(time_response);
                                        detail.SetResponseTime(postedDate);
                                        responsesByAddress[sentByResolved.Value] = detail;
                                    }
                                }
                                else
                                {
                                    var detail = new ResponseInfo();
                                    detail.SetAttendeeType(time_response);
                                    detail.SetResponseTime(postedDate);
                                    responsesByAddress[sentByResolved.Value] = detail;
                                }
                            }
                        }
                    }

                    // The next document is fetched before the current one's COM reference is
                    // released, because GetNextDocument needs the current document as its
                    // position.
                    var nextDoc = responses.GetNextDocument(responseDoc);
                    Marshal.ReleaseComObject(responseDoc);
                    responseDoc = nextDoc;
                }
            }
        }
        catch (Exception e)
        {
            Logger.Warn("Exception processing appointment responses. " + e.Message);
        }

        return responsesByAddress;
    }

    /// <summary>
    /// Maps a response value to an attendee type code: Yes gives 0, Confirmed and the time-response
    /// value give 1, No gives 3, and empty or any other value gives 2. The code is stored in
    /// ResponseInfo and later appended to attendee addresses.
    /// </summary>
    private static int GetTimeContextV1(string sentBy)
    {
        if (string.IsNullOrEmpty(sentBy))
            return 2;

        switch (sentBy)
        {
            case Constants.AppointmentTypeYes:
                return 0;
            case Constants.AppointmentTypeConfirmed:
            case Constants.AppointmentTimeResponse:
                return 1;
            case Constants.AppointmentTypeNo:
                return 3;
            default:
                return 2;
        }
    }

    /// <summary>
    /// Does nothing for a null or empty list. Otherwise each resolved address is passed to
    /// assignment, which decides the target collection; addresses found in lookupMap get their
    /// attendee type appended after Parser.PipeChar, and others are passed bare. Lookup uses the
    /// dictionary's default case-sensitive comparer, so the resolved form must match exactly.
    /// </summary>
    private static void AddressListToInternalAppointment(Configuration sys, NotesSession session,
        InternalAppointment dstAppntmnt, String addressList, Dictionary<String, ResponseInfo> lookupMap,
        Action<string> assignment)
    {
        if (!string.IsNullOrEmpty(addressList))
        {
            Logger.Debug("AddressListToInternalAppointment " + addressList);
            foreach (var notesName in NotesMailImporter.ResolveRecipientList(sys, session, addressList,
                                                                         sys.NotesNameResolutionAppointments))
            {
                if (lookupMap.ContainsKey(notesName.Value))
                {
                    assignment(notesName.Value + Parser.PipeChar + lookupMap[notesName.Value].AttendeeType());
                }
                else
                {
                    assignment(notesName.Value);
                }
            }
        }
    }
}
