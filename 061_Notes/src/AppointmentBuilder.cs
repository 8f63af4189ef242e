/*
 * Turns a Notes calendar document into an InternalAppointment for one mailbox user, or returns
 * null when the document should not be migrated. BuildAppointment handles ordinary calendar
 * entries and BuildResourceAppointment handles entries of a resource calendar. Both read items
 * through NotesItemHelper, run the date-range filter before most other work, resolve names to
 * addresses through NotesMailImporter, and add timezone and attachment data. For ordinary entries
 * the response documents are read first into a map from address to latest reply, and AddOrganizers
 * uses that map while filling each recipient list. BuildItemKey makes the per-user key that
 * AppointmentExporter uses as the appointment Id.
 */
namespace mireza.Migration.Notes;

using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Notes;
using Domino;
using NLog;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal sealed class AppointmentBuilder : AppointmentEnricher
{
    public AppointmentBuilder()
    {
    }

    private static readonly Logger logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Gets the internal Id of the item built from the Notes Id and the user
    /// </summary>
    public static string BuildItemKey(NotesDocument doc, string userId)
    {
        try
        {
            return string.Format("Lndoc://{0}-{1}", doc.UniversalID, userId);
        }
        catch
        {
            // Any exception, including one from a null doc, gives null instead of a key.
            return null;
        }
    }


    /// <summary>
    /// Builds an ordinary calendar entry for userId, with calEntryData becoming the item Id. It
    /// returns null when the start is outside the configured range, when a form 1 document looks
    /// like a reminder, or when legacy owner rules forbid migration.
    /// </summary>
    public static InternalAppointment BuildAppointment(Configuration configuration,
            NotesSession session, NotesDocument doc,
             UserStatistics stats, String calEntryData, String userId)
    {
        // At trace level the document's items are dumped for diagnosis, and the returned
        // dictionary is discarded.
        if (logger.IsTraceEnabled) NotesItemHelper.ReadItemsToDictionary(configuration, doc, "APPOINTMENT");

        DateTime startTime;
        DateTime endTime;
        int calendarType;

        String subject = NotesItemHelper.GetFirstItemText(doc, "Subject");
        startTime = NotesItemHelper.GetItemDate(doc, "StartDateTime");


        // The range check runs right after the start is read, so out-of-range entries cost no
        // further item reads or name lookups.
        if (!AppointmentFilter.CheckAppointmentDateIsInRange(configuration,
                                                             calEntryData,
                                                             subject,
                                                             String.Empty, startTime))
        {
            return null;
        }

        var form = NotesItemHelper.GetItemInt(doc, "Form");
        var location = NotesItemHelper.GetFirstItemText(doc, "Location");
        endTime = NotesItemHelper.GetItemDate(doc, "EndDateTime");
        var commonId = NotesItemHelper.GetFirstItemText(doc, "UNID");


        logger.Debug("subject:\t'{0}', location:\t'{1}', starttime:\t'{2}', endtime:\t'{3}' ",
                       subject, location, startTime, endTime);


        // Only form 1 documents get the reminder check. An empty location, or one containing any
        // of the three phrases, drops the entry.
        if (form == 1)
        {
            // skip all reminders
            if (string.IsNullOrEmpty(location)
               || location.Contains("Calendar Setup Invitation")
               || location.Contains("Meeting invitation:")
               || location.Contains("Sync Invitation:"))
            {
                logger.Debug("-------------------skipping reminder, return null---------------------- ");
                return null;
            }
        }

        // Without a UNID item, the document's own UniversalID is used as the common id.
        if (String.IsNullOrEmpty(commonId))
        {
            commonId = doc.UniversalID;
        }

        var item = new InternalAppointment(configuration, userId);
        item.Id = calEntryData;
        item.UserId = userId;
        item.CalendarName = InternalCalendar.MAIN_CALENDAR;
        item.CommonId = InternalAppointment.GetCommonId(configuration, commonId);

        if (!String.IsNullOrEmpty(subject))
        {
            item.Title = subject;
        }
        String fallbackRoom = NotesItemHelper.GetFirstItemText(doc, "RoomFallback");
        String fallbackLocation = NotesItemHelper.GetItemText(doc, "AlternateLocation");
        // RoomFallback takes precedence over AlternateLocation. If both are empty, the item's
        // location stays unset.
        if (!String.IsNullOrEmpty(fallbackRoom))
        {
            logger.Debug("	apt location:	'{0}'", fallbackRoom);
            item.Location = fallbackRoom;
        }
        else if (!String.IsNullOrEmpty(fallbackLocation))
        {
            logger.Debug("	apt Fallback location:	'{0}'", fallbackLocation);
            item.Location = fallbackLocation;
        }

        String notescontent = NotesItemHelper.GetFirstItemText(doc, "Body");

        item.TextContent = notescontent;

        String ownerRef = NotesItemHelper.GetFirstItemText(doc, "$Ref");

        // Owner lookup tries the configured users first and the user cache second. If neither
        // matches, ownership is left untouched, but the sender address is still resolved below.
        if (!String.IsNullOrEmpty(ownerRef))
        {
            UserConfiguration owner = configuration.LocateUserFromObjectRef(ownerRef, true);

            if (owner == null)
            {
                owner = UserCache.LocateUserFromObjectRef(ownerRef, true);
            }

            if (owner != null)
            {
                // In legacy mode a disallowed owner drops the whole appointment. Otherwise the
                // entry is kept, and IsOwner only records whether the owner and the user match.
                if (configuration.LegacySyncEventOptions)
                {
                    if (!ItemExporterBase.AllowOwnerMigration(configuration, owner.ImportName, userId, userId, true))
                    {
                        return null;
                    }
                }
                else
                {
                    item.IsOwner = ItemExporterBase.IsAppointmentOwner(owner.ImportName, userId);
                }
            }

            var result = NotesMailImporter.ResolveRecipientList(configuration, session,
                ownerRef, configuration.NotesNameResolutionAppointments);

            // Only the first resolved address becomes the sender. An empty result leaves
            // FromAddress unset.
            if (result.Count > 0)
            {
                item.FromAddress = result[0].Value;
            }
        }

        // The reply map must exist before the recipient lists are processed, because AddOrganizers
        // looks up each resolved address in it to append the reply value.
        var attendeeEntries = GetOrganzierFromResponses(configuration, session, doc, userId);

        foreach (var attendee in attendeeEntries.Keys)
        {
            logger.Debug("response {0} type {1} time {2} ", attendee, attendeeEntries[attendee].GetCount(),
                attendeeEntries[attendee].GetTimestamp());
        }

        logger.Debug("processing requiredAttendee");
        // Required, optional, folder and internet attendees go to the To list. AlternateLocation
        // and site resources go to the resources. SendTo, CopyTo, InetCopyTo and BlindCopyTo all
        // go to Cc.
        AddOrganizers(configuration, session, item, NotesItemHelper.GetItemText(doc, "requiredAttendee"), attendeeEntries, item.AddTo);

        logger.Debug("processing optionalAttendee");
        AddOrganizers(configuration, session, item, NotesItemHelper.GetItemText(doc, "optionalAttendee"), attendeeEntries, item.AddTo);

        logger.Debug("processing folderAttendee");
        AddOrganizers(configuration, session, item, NotesItemHelper.GetItemText(doc, "folderAttendee"), attendeeEntries, item.AddTo);

        logger.Debug("processing inetAttendee");
        AddOrganizers(configuration, session, item, NotesItemHelper.GetItemText(doc, "inetAttendee"), attendeeEntries, item.AddTo);

        logger.Debug("processing locationAttendee");
        AddOrganizers(configuration, session, item, NotesItemHelper.GetItemText(doc, "AlternateLocation"), attendeeEntries, item.AddResource);

        logger.Debug("processing siteResourcesAttendees");
        AddOrganizers(configuration, session, item, NotesItemHelper.GetItemText(doc, "siteResourcesAttendees"), attendeeEntries, item.AddResource);

        logger.Debug("adding resources {0}", StringUtil.GetListString(item.ToList));
        logger.Debug("processing CopyTo");

        AddOrganizers(configuration, session, item, NotesItemHelper.GetItemText(doc, "SendTo"), attendeeEntries, item.AddCc);

        logger.Debug("processing CopyTo");

        AddOrganizers(configuration, session, item, NotesItemHelper.GetItemText(doc, "CopyTo"), attendeeEntries, item.AddCc);

        logger.Debug("processing inetCopyTo");

        AddOrganizers(configuration, session, item, NotesItemHelper.GetItemText(doc, "InetCopyTo"), attendeeEntries, item.AddCc);

        logger.Debug("processing BlindCopyTo");

        AddOrganizers(configuration, session, item, NotesItemHelper.GetItemText(doc, "BlindCopyTo"), attendeeEntries, item.AddCc);
        logger.Debug("adding attendees {0}", StringUtil.GetListString(item.CcList));

        calendarType = NotesItemHelper.GetItemInt(doc, "AppointmentType");

        // AppointmentType 1 or 2 marks the entry as all day. The same value also steers the
        // default free/busy state and the equal-time adjustment below.
        if (calendarType == 2 || calendarType == 1)
        {
            item.AllDay = true;
        }

        int showTimeAs = NotesItemHelper.GetItemInt(doc, "PostedShowTimeAs");
        // PostedShowTimeAs 1 gives Busy. int.MinValue, treated as unset, gives Free for types 1
        // and 4 and Busy otherwise. The value 2 and every other value give OutOfOffice, so for
        // example 3 ends up OutOfOffice.
        switch (showTimeAs)
        {
            case 1:
                item.ShowBusy = true;
                item.FreeBusyType = FreeBusyType.Busy;
                break;
            case int.MinValue:
                // default depends on meeting type
                if (calendarType == 1 || calendarType == 4)
                {
                    item.ShowBusy = false;
                    item.FreeBusyType = FreeBusyType.Free;
                }
                else
                {
                    item.ShowBusy = true;
                    item.FreeBusyType = FreeBusyType.Busy;
                }
                break;
            case 2:
            default:
                item.ShowBusy = false;
                item.FreeBusyType = FreeBusyType.OutOfOffice;
                break;
        }
        // Values      State        Description
        // 1           True         Display the Alarm
        // 2           False        Hide the Alarm
        // If the Alarm field is not present, assume the setting is off and hide the alarm.
        int reminderSet = NotesItemHelper.GetItemInt(doc, "Alarm");
        int reminderSeconds = NotesItemHelper.GetItemInt(doc, "AlarmOffset");

        // AlarmOffset is negated into ReminderTime, so an offset of -15 becomes 15. An unset
        // offset leaves ReminderTime as it is, while Reminder is still turned on.
        if (reminderSet == 1)
        {
            item.Reminder = true;
            if (reminderSeconds != int.MinValue)
            {
                item.ReminderTime = -reminderSeconds;
            }
        }

        // Empty category names are skipped; each other name becomes a ColoredCategory that carries
        // only the name.
        foreach (string cat in NotesItemHelper.GetItemTextList(doc, "Categories"))
        {
            if (!String.IsNullOrEmpty(cat))
            {
                item.Categories.Add(new ColoredCategory { Name = cat });
            }
        }
        // adjust event start/end for cal
        if (startTime > endTime)
        {
            // An end before the start is replaced by the start plus 15 minutes, so 10:00 to 09:00
            // becomes 10:00 to 10:15.
            endTime = startTime.AddMinutes(15);
        }
        if (calendarType != 2) // 1 day events need to be same time 
        {
            // Zero-length entries of any type other than 2 are stretched to 15 minutes, while type
            // 2 keeps its equal times.
            if (startTime == endTime)
            {
                endTime = endTime.AddMinutes(15);
            }
        }
        item.StartDate = startTime;
        item.EndDate = endTime;

        if (item.AllDay)
        {
            // use only date for Start- and Endtime,
            item.StartDate = item.StartDate.Date;
            // The end becomes midnight after the end's calendar day. A type 2 entry with equal
            // start and end therefore covers exactly one day, and one ending at 17:00 is extended
            // to that night's midnight.
            item.EndDate = item.EndDate.Date.AddDays(1);
        }

        int docIsPrivate = NotesItemHelper.GetItemInt(doc, "Private");
        // Only the value 1 sets Private; anything else leaves the default.
        if (docIsPrivate == 1)
        {
            item.Private = true;
        }

        // timezone processing
        var timeZone = NotesItemHelper.GetFirstItemText(doc, "$TimeZone");
        // When no zone detail comes back, both zone ids stay unset. The same tzDetail, possibly
        // null, is also passed to the scheduling object below.
        TimeZoneDetail tzDetail = NotesTimeZoneUtils.GetTimeZone(timeZone);
        if (tzDetail != null)
        {
            item.WindowsTzId = tzDetail.WindowsName;
            item.TzId = tzDetail.OlsonId;
        }

        // Attachments are added before the summary log line, which reports their count, and before
        // the scheduling object.
        AppointmentEnricher.AddAttachments(configuration, doc, item, userId);

        logger.Debug("ShowTimeAs:{0} Alarm:{1} AlarmOffset:{2}  AppointmentType:{3} Private:{4} timezone:{5}  attachments:{6}",

             showTimeAs, reminderSet, reminderSeconds, calendarType, docIsPrivate, timeZone, item.Attachments.Count);

        if (form == 1)
        {
            logger.Debug("export to ics");
            // Only form 1 documents get a scheduling object, and it is built after all other
            // fields of the item are set.
            AppointmentEnricher.AddItemSchedulingObject(item, doc, tzDetail, userId, configuration.IsExchangeWsImport());
        }

        return item;

    }


    /// <summary>
    /// Builds an entry of a resource calendar for the given user. The $Ref owner must resolve to a
    /// configured or cached user whose import name equals the user's, ignoring case. Otherwise the
    /// method returns null, or throws NotesExporterException when unmatched owners are not
    /// configured to be ignored.
    /// </summary>
    public static InternalAppointment BuildResourceAppointment(
            Configuration configuration, NotesSession session,
             NotesDocument doc,
             UserStatistics stats, String calEntryData, UserConfiguration user)
    {
        if (logger.IsTraceEnabled) NotesItemHelper.ReadItemsToDictionary(configuration, doc, "RESOURCE APPOINTMENT");
        // Owner
        // build and populate calendar user
        // there is no way of finding out of the calendar appointment was
        // send to a single resource. Because of the migration scenario i assume
        // that an resource exists to be found in configuration

        string userId = user.ImportName;

        String owner = NotesItemHelper.GetFirstItemText(doc, "$Ref");

        UserConfiguration ownerUserConfig = configuration.LocateUserFromObjectRef(owner, true);

        if (ownerUserConfig == null)
        {
            ownerUserConfig = UserCache.LocateUserFromObjectRef(owner, true);
        }

        if (ownerUserConfig == null)
        {
            if (!configuration.NotesIgnoreResourceAppointmentsWithoutConfig)
            {
                throw new NotesExporterException(
                "Provided Resource Config does not match with the legacy mailfile of the resource. A migrated resource is always only assiged to one mailbox");
            }
            logger.Debug("ignoring resource {0} not assigned to a usermigration", owner);
            return null;
        }

        // Entries whose owner is a different user are skipped with null, so each resource entry is
        // built only for its owner's mailbox.
        if (!ownerUserConfig.ImportName.Equals(userId, StringComparison.InvariantCultureIgnoreCase))
        {
            logger.Debug("skipping resouce calendar {0} because of different user", owner);
            return null;
        }


        DateTime startTime;
        DateTime endTime;

        startTime = NotesItemHelper.GetItemDate(doc, "StartDateTime");

        var subject = NotesItemHelper.GetFirstItemText(doc, "Subject");
        // Unlike BuildAppointment, the owner checks run before the date filter, so an unmatched
        // owner can throw even for an out-of-range entry.
        if (!AppointmentFilter.CheckAppointmentDateIsInRange(configuration,
                                                             calEntryData,
                                                             subject,
                                                             String.Empty, startTime))
        {
            return null;
        }

        endTime = NotesItemHelper.GetItemDate(doc, "EndDateTime");

        logger.Debug("subject:\t'{0}', starttime:\t'{1}', endtime:\t'{2}' ",
                        subject, startTime, endTime);

        var item = new InternalAppointment(configuration, userId);

        item.Id = calEntryData;
        item.UserId = userId;
        item.CalendarName = InternalCalendar.MAIN_CALENDAR;
        // Here the common id always comes from UniversalID; the UNID item is not consulted.
        item.CommonId = InternalAppointment.GetCommonId(configuration, doc.UniversalID);

        if (!String.IsNullOrEmpty(subject))
        {
            item.Title = subject;
        }

        var location = NotesItemHelper.GetFirstItemText(doc, "Location");
        if (!String.IsNullOrEmpty(location))
        {
            item.Location = location;
        }

        var notesSender = NotesItemHelper.GetFirstItemText(doc, "$Ref");
        if (!String.IsNullOrEmpty(notesSender))
        {
            var result = NotesMailImporter.ResolveRecipientList(configuration, session, notesSender, configuration.NotesNameResolutionAppointments);
            if (result.Count > 0)
            {
                item.FromAddress = result[0].Value;
            }
        }


        // Equal times are also pushed out here: any end at or before the start becomes the start
        // plus 15 minutes, so 14:00 to 14:00 becomes 14:00 to 14:15.
        if (endTime <= startTime)
        {
            endTime = startTime.AddMinutes(15);
        }

        item.StartDate = startTime;
        item.EndDate = endTime;

        // timezone processing
        var timeZone = NotesItemHelper.GetFirstItemText(doc, "$TimeZone");
        TimeZoneDetail tzDetail = NotesTimeZoneUtils.GetTimeZone(timeZone);
        if (tzDetail != null)
        {
            item.WindowsTzId = tzDetail.WindowsName;
            item.TzId = tzDetail.OlsonId;
        }

        AppointmentEnricher.AddAttachments(configuration, doc, item, userId);

        // Resource entries have no type-based default. Unset and 1 both mean Busy, and every other
        // value means OutOfOffice.
        switch (NotesItemHelper.GetItemInt(doc, "PostedShowTimeAs"))
        {
            case int.MinValue:
            case 1:
                item.ShowBusy = true;
                item.FreeBusyType = FreeBusyType.Busy;
                break;
            default:
                item.ShowBusy = false;
                item.FreeBusyType = FreeBusyType.OutOfOffice;
                break;
        }

        return item;
    }





    /// <summary>
    /// Builds a map from resolved email address to latest reply, taken from the document's response
    /// documents. A response counts only if its form is Notice and either the $REF item, read as an
    /// int, is not 1 or the response's Reason is 1. Sender and status must both be present, and the
    /// sender must resolve to a non-empty address.
    /// </summary>
    private static Dictionary<string, SyncCheckpoint> GetOrganzierFromResponses(Configuration configuration,
            NotesSession session, NotesDocument doc,
            string mailbox)
    {
        var result = new Dictionary<string, SyncCheckpoint>();

        try
        {
            var responses = doc.Responses;

            if (responses.Count > 0)
            {
                bool isOwner = NotesItemHelper.GetItemInt(doc, "$REF") == 1;

                logger.Debug("Calendar response count: {0}, adId: {1}", responses.Count, isOwner);

                // iterate the response
                var response = responses.GetFirstDocument();

                while (response != null)
                {
                    var form = NotesItemHelper.GetFirstItemText(response, "Form");

                    var calenderDateStart = NotesItemHelper.GetItemDate(response, "StartDateTime");
                    var calenderDateEnd = NotesItemHelper.GetItemDate(response, "EndDateTime");
                    int reason = NotesItemHelper.GetItemInt(response, "Reason");
                    // Reason 1 marks the response as deleted, which lets a Notice count even when
                    // isOwner is true.
                    bool deleted = reason == 1;
                    logger.Debug("trying response form: '{0}' start: {1} end: {2}  deleted: {3} ",
                        form,
                        calenderDateStart.ToString("yyyyMMddHHmmssffffff"),
                        calenderDateEnd.ToString("yyyyMMddHHmmssffffff"),
                        reason);

                    if (form.Equals("Notice", StringComparison.InvariantCultureIgnoreCase) && (!isOwner || deleted))
                    {

                        if (logger.IsTraceEnabled) NotesItemHelper.ReadItemsToDictionary(configuration, response, "RESPONSE");
                        var sender = NotesItemHelper.GetFirstItemText(response, "From");
                        var responseStatus = NotesItemHelper.GetFirstItemText(response, "ResponseStatus");
                        var responseTime = NotesItemHelper.GetItemDate(response, "ResponseTime");

                        logger.Debug("	responder '{0}' '{1}'", sender, responseStatus);
                        if (!string.IsNullOrEmpty(sender) && !string.IsNullOrEmpty(responseStatus))
                        {
                            var findResult = NotesMailImporter.ResolveNameEntry(configuration, session, sender, configuration.NotesNameResolutionAppointments);
                            if (!string.IsNullOrEmpty(findResult.Value))
                            {
                                var emailAddress = findResult.Value;
                                var status = GetResponseString(responseStatus);

                                if (!result.ContainsKey(emailAddress))
                                {
                                    var detail = new SyncCheckpoint();
                                    detail.SetCount(status);
                                    detail.SetTimestamp(responseTime);
                                    result[emailAddress] = detail;
                                }
                                else
                                {
                                    // Only a strictly later ResponseTime replaces the stored
                                    // reply, so a reply with an equal timestamp keeps the first
                                    // one.
                                    if (responseTime > result[emailAddress].GetTimestamp())
                                    {
                                        var detail = new SyncCheckpoint();
                                        detail.SetCount(status);
                                        detail.SetTimestamp(responseTime);
                                        result[emailAddress] = detail;
                                    }
                                }
                            }
                        }
                    }

                    var lastResponse = response;
                    response = responses.GetNextDocument(response);

                    // The next document is fetched before the current COM object is released,
                    // because GetNextDocument needs the current one as its position.
                    Marshal.ReleaseComObject(lastResponse);
                }
            }
        }
        catch (Exception e)
        {
            // Any failure stops the walk and returns the entries collected so far, so the
            // appointment is still built with partial or no reply data.
            logger.Warn("exception during reading response details. ", e.Message);
        }

        return result;
    }

    /// <summary>
    /// Maps a ResponseStatus string to the value stored with each reply: "1" gives 0, "2" and "4"
    /// give 1, "3" gives 3, and empty or any other text gives 2.
    /// </summary>
    private static int GetResponseString(string responseStatus)
    {
        if (string.IsNullOrEmpty(responseStatus))
        {
            return 2;
        }
        switch (responseStatus)
        {
            case "1":
                return 0;
            case "2":
            case "4":
                return 1;
            case "3":
                return 3;
            default:
                return 2;
        }

    }

    /// <summary>
    /// Resolves the text of a recipient item to addresses and passes each address to the given add
    /// method. An address found in the reply map gets Definitions.SEPERATOR and the stored reply
    /// value appended, so a recipient who replied "1" is added as the address, the separator and 0.
    /// The lookup is exact and case-sensitive, because the map uses the default string comparer,
    /// and an empty source adds nothing.
    /// </summary>
    private static void AddOrganizers(Configuration configuration,
            NotesSession session, InternalAppointment item, String orginazingSource,
            Dictionary<string, SyncCheckpoint> attendeeEntries,
            Action<string> addOrganizerMethod)
    {
        if (!String.IsNullOrEmpty(orginazingSource))
        {
            logger.Debug("processing {0}", orginazingSource);
            var result = NotesMailImporter.ResolveRecipientList(configuration, session, orginazingSource, configuration.NotesNameResolutionAppointments);

            foreach (var recipient in result)
            {
                if (attendeeEntries.ContainsKey(recipient.Value))
                {
                    addOrganizerMethod.Invoke(recipient.Value + Definitions.SEPERATOR + attendeeEntries[recipient.Value].GetCount().ToString());
                }
                else
                {
                    addOrganizerMethod.Invoke(recipient.Value);
                }
            }
        }
    }
}
