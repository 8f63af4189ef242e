/*
 * Imports one user's locally stored calendars and appointments into Google Calendar through the v3
 * API. The constructor picks the acting Google account. CreateCalendars lists the existing Google
 * calendars into mappedCalendars, creates any that are missing, records source ids and applies
 * sharing rules. ProcessCalendars, which relies on that map, then handles each calendar's events.
 * For each calendar it loads the events already in Google, skips local items found there, uploads
 * attachments to Drive, and sends the rest in batches. Non-recurring events can go in one batch
 * request; recurring ones are imported singly, with their RDATE and EXDATE instances repaired
 * afterwards. The event dictionaries are filled per calendar and never cleared, so they keep
 * growing for the life of the instance.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Requests;
using Google.GData.Apps;
using Newtonsoft.Json;
using NLog;
using NLog.Fluent;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Imports the calendars in a mailbox.
    /// </summary>
    internal class GoogleCalendarV3Importer : IGoogleCalendarImporter
    {
        /// <summary>
        /// One static logger is shared by every importer instance.
        /// </summary>
        private static readonly NLog.Logger log = LogManager.GetLogger("GCalV3Importer");

        /// <summary>
        /// Account that owns the target calendars and is used for every Calendar service call. For
        /// a user this is the mapped import email; for any other object type it is the admin
        /// account.
        /// </summary>
        private readonly string GoogleUserId;
        /// <summary>
        /// Key into the local database, taken from the user's ImportName; all local calendar,
        /// appointment and document lookups use it.
        /// </summary>
        private readonly string LegacyUserId;
        private readonly GoogleServiceFactory services;
        private readonly UserConfiguration userConfig;
        private readonly GoogleAdminService adminService;
        private readonly Configuration config;
        private readonly IRetryExecuter batchExecutor;
        /// <summary>
        /// Google events already present, keyed by the value of their PROP_LEGACY_ID private
        /// property or EXTENSION_ID shared property. These keys are matched against local Id and
        /// LegacyId to skip items that were imported before.
        /// </summary>
        private readonly Dictionary<string, Event> migratedEvents =
            new Dictionary<string, Event>();
        /// <summary>
        /// Same keying as migratedEvents, but holds only events whose status is "cancelled". An
        /// item found here is revived with Update or Patch on the existing Google id instead of
        /// being imported as a new event.
        /// </summary>
        private readonly Dictionary<string, Event> migratedCanceledEvents =
            new Dictionary<string, Event>();
        /// <summary>
        /// Calendar name mapped to its Google calendar list entry. The primary Google calendar is
        /// stored under InternalCalendar.MAIN_CALENDAR; other calendars are stored under their
        /// Summary.
        /// </summary>
        private readonly Dictionary<string, CalendarListEntry> mappedCalendars =
                new Dictionary<string, CalendarListEntry>();
        /// <summary>
        /// Local calendar SourceId mapped to the Google calendar id, handed to CreateAppointmentV3
        /// for every event. Entries are added with Add, so a repeated SourceId throws.
        /// </summary>
        private readonly Dictionary<string, string> sourceIdGoogleIdMap =
                new Dictionary<string, string>();

        public GoogleCalendarV3Importer(Configuration config, UserConfiguration user,
            GoogleAdminService adminService)
        {
            this.config = config;
            this.userConfig = user;
            this.adminService = adminService;

            // Only the User object type acts as itself; every other type works through the admin
            // account.
            if (user.ObjectType.Equals(UserType.User))
            {
                GoogleUserId = GoogleAddressUtil.GetEmail(user, this.config,
                    Direction.IMPORT);
            }
            else
            {
                GoogleUserId = config.GMailAdminName;
            }
            LegacyUserId = user.ImportName;

            // Factory for the per-user Calendar clients; each services.Calendar(...) call below
            // goes through it.
            services = new GoogleServiceFactory(this.config);
            // Retry wrapper applied only to whole batch executions in BatchImportEventItems, with
            // the configured retry count. Single requests use ExecuteWithRetry instead.
            batchExecutor = new RetryExecuterBase(
                new RetryExecuterManualConfiguration(config.GMailRetryCount,
                    120 * 1000, 10 * 1000)
            );
        }

        /// <summary>
        /// Test the connection to the backend mailbox.
        /// </summary>
        /// <param name="admin">switch to admin service</param>
        public void TestConnection(bool admin = false)
        {
            // Listing the calendars proves the connection works; any failure surfaces as an
            // exception from the list call. As a side effect this also fills mappedCalendars.
            this.GetMigratedCalendars(admin);
        }

        public void CreateCalendars(UserStatistics stats)
        {
            try
            {
                // The status is set before any Google call, so the user's statistics show this
                // phase even when it fails.
                stats.UpdateStatus("Import Calendars", MigrationState.Running);
                log.Debug("CreateCalendars");

                // Verify Connection
                this.GetMigratedCalendars();

                // Every local calendar of the user is visited; GetMigratedCalendars must run first
                // so existing Google calendars are reused.
                var dbAccess = DbAccessFactory.Create(this.config,
                    typeof(InternalCalendar), LegacyUserId, true);
                foreach (var entry in dbAccess.GetEntries("Calendar", LegacyUserId))
                {
                    var cal = new InternalCalendar(this.config, LegacyUserId);
                    cal.Load(entry.Id);
                    // Matching is by name only, so a Google calendar with the same Summary is
                    // reused instead of duplicated.
                    if (!mappedCalendars.ContainsKey(cal.Name))
                    {
                        log.Debug("Create Calendar: " + cal.Name);
                        var googleCal = ConvertToGoogleCalendar(cal);
                        // Insert returns a Calendar resource. The list entry is then fetched for
                        // the new id, so the map holds the same type as the listing, including the
                        // TimeZone that ProcessCalendars reads.
                        googleCal = services.Calendar(GoogleUserId).Calendars
                                .Insert(googleCal)
                                .ExecuteWithRetry(config);
                        mappedCalendars[cal.Name] = services.Calendar(GoogleUserId).CalendarList
                                .Get(googleCal.Id)
                                .ExecuteWithRetry(config);
                    }

                    // Add throws on a repeated SourceId, including when CreateCalendars runs twice
                    // on one instance; the catch below wraps that into a GoogleImporterException.
                    if (!string.IsNullOrEmpty(cal.SourceId))
                    {
                        sourceIdGoogleIdMap.Add(cal.SourceId, mappedCalendars[cal.Name].Id);
                    }

                    // Sharing rules are applied to both newly created and already existing
                    // calendars.
                    if (this.config.MigrateCalendarACLs)
                    {
                        CreateCalendarPermissions(cal, mappedCalendars[cal.Name]);
                    }
                }
            }
            catch (Exception e)
            {
                // The message joins the outer and inner messages with a colon, for example "Bad
                // Request:timeout", and the same text is logged and thrown.
                var message = new StringBuilder();
                message.Append(e.Message);
                if (e.InnerException != null)
                {
                    message.Append(':');
                    message.Append(e.InnerException.Message);
                }
                log.Error(e, $"Failed to migrate calendars: {message}");
                throw new GoogleImporterException($"Failed to migrate calendars: {message}", e);
            }
        }

        /// <summary>
        /// Depends on mappedCalendars having been filled by CreateCalendars or TestConnection. A
        /// local calendar with no Google match has no events sent.
        /// </summary>
        public void ProcessCalendars(UserStatistics stats)
        {
            var dbAccess = DbAccessFactory.Create(this.config, typeof(InternalCalendar), LegacyUserId, true);
            foreach (var entry in dbAccess.GetEntries("Calendar", LegacyUserId))
            {
                var cal = new InternalCalendar(this.config, LegacyUserId);
                cal.Load(entry.Id);

                if (mappedCalendars.ContainsKey(cal.Name))
                {
                    // The main calendar is flagged so CreateAppointmentV3 receives it as the
                    // default calendar.
                    var main = cal.Name.Equals(InternalCalendar.MAIN_CALENDAR);

                    // The calendar's Google time zone is used for its events. An empty or null
                    // zone falls back to GoogleImportDefaultTimezone.
                    var tzId = mappedCalendars[cal.Name].TimeZone;
                    if (tzId == null || "".Equals(tzId))
                    {
                        tzId = config.GoogleImportDefaultTimezone;
                    }
                    ProcessEventList(stats,
                        mappedCalendars[cal.Name].Id, cal.Name,
                        tzId, main
                    );
                }

                // The local calendar record is removed even when it had no Google match, unless
                // RetainLocalData is set. Removal happens only after its events have been
                // processed.
                if (!config.RetainLocalData)
                {
                    dbAccess.Delete(entry.Id);
                }
            }
        }

        /// <summary>
        /// Imports the user's main-calendar events into a resource calendar. The calendar id is the
        /// resource email resolved by the admin resource service from LegacyUserId.
        /// </summary>
        public void ProcessResourceCalendar(UserStatistics stats)
        {
            log.Debug("Process Resource Calendar");

            var admin = new GoogleCalendarResourceService(this.config, this.config.GMailAdminName);
            var calendarId = admin.GetResourceEmail(this.LegacyUserId);
            log.Debug("  --> all with email: " + calendarId);

            // Without a resource email there is no target calendar, so the whole step fails with
            // an exception.
            if (calendarId == null)
            {
                log.Warn("No Resource Calendar email found!");
                throw new GoogleImporterException("No Resource Calendar email found!");
            }
            log.Debug("  --+ found calendar: " + calendarId);

            // Reading the calendar confirms it is reachable by GoogleUserId and supplies its time
            // zone. Unlike ProcessCalendars, a null time zone is passed on without a default.
            Calendar googleCal = this.services.Calendar(this.GoogleUserId).Calendars
                .Get(calendarId)
                .ExecuteWithRetry(config);
            log.Debug("  --+ returned calendar: " + calendarId + ": with google object " + JsonConvert.SerializeObject(googleCal));

            this.ProcessEventList(stats, calendarId, InternalCalendar.MAIN_CALENDAR, googleCal.TimeZone, true);
        }

        #region "Public Utility Functions"

        /// <summary>
        /// Pages through the calendar list until NextPageToken is empty. A null page also ends the
        /// loop by clearing the token. Later calendars with the same name overwrite earlier map
        /// entries.
        /// </summary>
        private void GetMigratedCalendars(bool admin = false)
        {
            CalendarList googleCalList = null;
            var calListRequest = services.Calendar(GoogleUserId, admin).CalendarList.List();
            do
            {
                googleCalList = calListRequest.ExecuteWithRetry(config);
                if (googleCalList != null)
                {
                    calListRequest.PageToken = googleCalList.NextPageToken;
                    if (googleCalList.Items != null && googleCalList.Items.Any())
                    {
                        foreach (var calItem in googleCalList.Items)
                        {
                            // A calendar whose Summary is literally MAIN_CALENDAR is skipped, so
                            // it cannot overwrite the primary calendar's entry under that name.
                            var name = calItem.Summary;
                            if (name != null &&
                                name.Equals(InternalCalendar.MAIN_CALENDAR))
                            {
                                log.Debug("Skip Main Calendar");
                                continue;
                            }
                            else
                            {
                                // The ?? operator binds tighter than ?:, so a missing Primary flag
                                // counts as false and the Summary is used.
                                name = calItem.Primary ?? false ?
                                    InternalCalendar.MAIN_CALENDAR : calItem.Summary;
                                this.mappedCalendars[name] = calItem;
                            }
                        }
                    }
                }
                else
                {
                    calListRequest.PageToken = null;
                }
            } while (!string.IsNullOrEmpty(calListRequest.PageToken));
        }

        /// <summary>
        /// Loads every event of one Google calendar into migratedEvents or migratedCanceledEvents.
        /// ShowDeleted is needed so cancelled events come back and can be revived instead of
        /// imported twice.
        /// </summary>
        private void FetchMigratedEvents(string eventCalGoogleId)
        {
            var request = services.Calendar(GoogleUserId)
                .Events.List(eventCalGoogleId);

            request.AlwaysIncludeEmail = true;
            request.ShowDeleted = true;

            do
            {
                var eventList = request
                    .ExecuteWithRetry(config);
                if (null != eventList)
                {
                    request.PageToken = eventList.NextPageToken;
                    if (eventList.Items != null && eventList.Items.Any())
                    {
                        foreach (var eventItem in eventList.Items)
                        {
                            // Events without extended properties, or without either id property,
                            // are ignored and therefore never treated as migrated.
                            if (eventItem.ExtendedProperties != null)
                            {
                                var googleEntry = default(KeyValuePair<string, string>);

                                // The private PROP_LEGACY_ID takes priority; the shared
                                // EXTENSION_ID is read only when the private one is absent.
                                // ContainsKey matches case-sensitively, while the lookup
                                // afterwards ignores case.
                                if ((eventItem.ExtendedProperties.Private__ != null) &&
                                    (eventItem.ExtendedProperties.Private__.ContainsKey(
                                        GoogleAppointment.PROP_LEGACY_ID)))
                                {

                                    googleEntry = eventItem.ExtendedProperties.Private__
                                        .FirstOrDefault(item =>
                                        string.Equals(item.Key,
                                            GoogleAppointment.PROP_LEGACY_ID,
                                            StringComparison.InvariantCultureIgnoreCase)
                                        );
                                }
                                else if ((eventItem.ExtendedProperties.Shared != null) &&
                                   (eventItem.ExtendedProperties.Shared
                                        .ContainsKey(GoogleAppointment.EXTENSION_ID)))
                                {

                                    googleEntry = eventItem.ExtendedProperties.Shared
                                        .FirstOrDefault(item =>
                                        string.Equals(item.Key,
                                            GoogleAppointment.EXTENSION_ID,
                                            StringComparison.InvariantCultureIgnoreCase));
                                }

                                // Append entries
                                if (!googleEntry.Equals(
                                    default(KeyValuePair<string, string>)))
                                {
                                    // For example, an event whose private id value is "abc" and
                                    // whose status is "cancelled" is stored as
                                    // migratedCanceledEvents["abc"].
                                    if (("cancelled").Equals(eventItem.Status))
                                    {
                                        this.migratedCanceledEvents[googleEntry.Value]
                                            = eventItem;
                                    }
                                    else
                                    {
                                        this.migratedEvents[googleEntry.Value] = eventItem;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    request.PageToken = null;
                }

            } while (!string.IsNullOrEmpty(request.PageToken));
        }

        /// <summary>
        /// True only when the item has a LegacyId and that id keys a live, non-cancelled Google
        /// event.
        /// </summary>
        private Boolean IsMigratedEvent(InternalAppointment item)
        {
            return !String.IsNullOrEmpty(item.LegacyId) &&
                this.migratedEvents.ContainsKey(item.LegacyId);
        }

        /// <summary>
        /// Runs the event import for one Google calendar. It refreshes the migrated-event maps,
        /// then reads local appointments stored under the folder eventCalName. It skips those
        /// already in Google and sends the rest in chunks of GMailMaxBatchCount.
        /// </summary>
        private void ProcessEventList(UserStatistics stats,
            string eventCalGoogleId, string eventCalName, string eventCalTzId, bool defaultCal)
        {
            log.Debug("fetch all already migrated events");
            this.FetchMigratedEvents(eventCalGoogleId);

            log.Debug("Process Local Events");
            var dbAccess = DbAccessFactory.Create(this.config, typeof(InternalAppointment), LegacyUserId, true);
            var elements = dbAccess.GetEntries("Calendar", LegacyUserId,
                "Folder", eventCalName);
            var gItems = new List<GoogleAppointment>();
            long attachmentsTotalSize = 0;
            for (int i = 0; i < elements.Length; i++)
            {
                // The stop flag is checked before each item. Throwing here drops any items still
                // waiting in gItems without sending them.
                if (Controller.Stop)
                {
                    throw new GoogleImporterException(
                        @"Stop key pressed, aborting operation.");
                }
                InternalAppointment iCalItem = new InternalAppointment(this.config, this.LegacyUserId);
                // Items that fail to load or fall outside the configured date range are skipped
                // without a result entry.
                if (!iCalItem.Load(elements[i].Id) ||
                    !AppointmentFilter.CheckAppointmentDateIsInRange(this.config, iCalItem))
                {
                    continue;
                }

                // Both the local Id and the LegacyId are checked, because the Google-side key is
                // whatever value was stored in the event's id property.
                if (this.migratedEvents.ContainsKey(iCalItem.Id) ||
                    this.IsMigratedEvent(iCalItem))
                {
                    // Skipped items are still reported as migrated, with a size of 0 in their
                    // import message.
                    ItemResultsHelper.ProcessResults(config, dbAccess, stats,
                      new BatchResult[] {
                                new BatchResult(iCalItem.Id, 0xc9,
                                    "Previously migrated, skipping.", string.Format(@"{0} - {1}",
                            iCalItem.StartDate,iCalItem.Title), null)
                      },
                           MessageType.Migrated,
                                new IImportMessage[] {
                                    new ImportMessageBase(iCalItem.Id,0)},
                                                    LegacyUserId
                   );
                    continue;
                }

                // The appointment is converted with the calendar's time zone and the source-id
                // map, so references to other calendars can be resolved.
                GoogleAppointment gItem = GoogleAppointment.CreateAppointmentV3(
                    this.config, this.userConfig, iCalItem,
                    eventCalGoogleId, eventCalTzId, defaultCal, this.sourceIdGoogleIdMap);

                // Attachments are uploaded before the event is queued, so their Drive references
                // are already on EntryV3 when it is sent. Their sizes add up in
                // attachmentsTotalSize for the current chunk.
                if (this.config.MigrateGoogleApointmentAttachments &&
                        iCalItem.Attachments.Count > 0)
                {
                    this.ImportEventAttachments(stats, iCalItem, ref attachmentsTotalSize, gItem);
                }

                gItems.Add(gItem);

                // The chunk is flushed when it reaches exactly the limit: with a limit of 50, the
                // 50th item triggers a send. With a limit of 0 or below, this never matches and
                // everything goes in the final send.
                if (gItems.Count == this.config.GMailMaxBatchCount)
                {
                    this.SaveMigratedEvents(gItems, dbAccess, stats,
                        eventCalGoogleId, attachmentsTotalSize);
                    gItems = new List<GoogleAppointment>();
                    attachmentsTotalSize = 0;
                }
            }

            // Sends the last partial chunk; the counters need no reset because the method ends
            // here.
            if (gItems.Count > 0)
            {
                this.SaveMigratedEvents(gItems, dbAccess, stats,
                    eventCalGoogleId, attachmentsTotalSize);
            }
        }

        /// <summary>
        /// Uploads an appointment's attachments to Google Drive, shares them with its recipients
        /// and adds an EventAttachment reference for each one to gItem. Errors are logged and
        /// swallowed, at the attachment level and for the whole event, so the event is still
        /// imported.
        /// </summary>
        private void ImportEventAttachments(UserStatistics stats,
                InternalAppointment iCalItem, ref long attachmentsTotalSize,
                GoogleAppointment gItem)
        {
            try
            {
                log.Debug("[{0}] importing attachements: {1}",
                    iCalItem.Id, string.Join(";", iCalItem.Attachments
                        .Select(clb => clb.FileName)));
                // Create Option Class & import elements

                var innerDocument = new GoogleDriveFileImporter(this.config,
                   this.userConfig,
                   this.adminService, null);

                // Every recipient in ToList, with its attendee status stripped, gets an ACL entry
                // on each uploaded file.
                var userAcl = iCalItem.ToList.Select(x => new mireza.Migration.Core.AclItem()
                {
                    User = mireza.Common.StringUtil.StripAttendeeStatusFromRecipient(x)
                }).ToList();

                log.Debug("Attachments to be shared with: {0}.", string.Join(";", userAcl.Select(clc => clc)));

                List<UploadedDocument> uploadedDocuments = new List<UploadedDocument>();

                // An owned appointment uploads as GoogleUserId. Otherwise the organiser's address
                // is tried, so the file lands in that user's Drive.
                var importasUserId = iCalItem.IsOwner ? this.GoogleUserId : iCalItem.FromAddress;

                log.Debug(".....Start to upload iCalItem attachment by {0} to {1}", importasUserId, this.GoogleUserId);

                // Domain replacement and name to Google Drive User resolution:
                if (!iCalItem.IsOwner)
                {
                    // apply the replacing domain onto the FromAddress in order to map to the correct drive user ID
                    String tempImportId = importasUserId;
                    // The organiser address is mapped forward to its new domain before it is
                    // looked up among the migrated users.
                    mireza.Migration.Core.DomainReplacer.ReplaceDomainAddreses(ref tempImportId, mireza.Migration.Core.DomainReplacementType.FORWARD, this.config, null);

                    // The status read before the cached-user load is written back afterwards,
                    // keeping the user's displayed status text as it was.
                    var status = stats.Status;
                    log.Debug($"Importer as user: {tempImportId}, got from appointment FromAddress");

                    Dictionary<string, string> primaryEmails, aliasEmails;
                    this.adminService.LoadCachedUsers(LegacyUserId, out primaryEmails, out aliasEmails, innerDocument.UserHandlerImpl);
                    stats.UpdateStatus(status, MigrationState.Running);

                    // Validate if FromAddress is part of migrated Users, otherwise set GUser as the Owner
                    if ((primaryEmails == null) || (!primaryEmails.ContainsKey(tempImportId)))
                    {
                        log.Debug("Drive importer as user {0} is not part of migrated users. switch back to @GUDataMigration", tempImportId, this.GoogleUserId);
                        tempImportId = this.GoogleUserId;
                    }

                    // We need to assign the correct user ID to their document, otherwise the attachment will be lost in somewhere
                    importasUserId = tempImportId;
                }

                foreach (var att in iCalItem.Attachments)
                {
                    try
                    {
                        // The document id is a SHA1 of the title, organiser, start time in
                        // sortable "s" format, file name and byte length. For example,
                        // "Plan-owner-<start>-x.pdf-1024" is hashed; identical inputs give the
                        // same id on a rerun, which the overwrite check relies on.
                        var attachId = this.CreateAttachmentId(
                            iCalItem.Title,
                            iCalItem.FromAddress,
                            iCalItem.StartDate.ToString("s"),
                            att.FileName, att.Content.Length);
                        var document = this.CreateDocumentFill(att, userAcl, attachId);
                        log.Debug("Document created " + document.FileName);
                        innerDocument.ImportFile(document, null, stats,
                            uploadedDocuments: uploadedDocuments,
                            destFolderId: null, userName: importasUserId, useUserWeblinks: false,
                            overwriteCheck: true, logToStatistics: true);

                        // Not all attachments are imported, so only count uploaded attachments
                        if (this.config.MigrationPlatform != MigrationPlatformExport.PlatformExport)
                        {
                            attachmentsTotalSize += att.Content.Length;
                        }

                        // Add Attachment reference to Google Event
                        if (gItem.EntryV3.Attachments == null)
                        {
                            gItem.EntryV3.Attachments = new List<EventAttachment>();
                        }

                        // The reference is taken from the last entry ImportFile added to
                        // uploadedDocuments. If the list is empty, Last throws and the
                        // per-attachment catch skips this file.
                        var uploadDoc = uploadedDocuments.Last();
                        gItem.EntryV3.Attachments.Add(new EventAttachment()
                        {
                            Title = uploadDoc.FileName,
                            FileUrl = uploadDoc.DocumentUri,
                            FileId = uploadDoc.Id
                        });
                    }
                    catch (Exception attachmentEx)
                    {
                        // A failed attachment is only logged, so the remaining attachments and the
                        // event itself still go ahead.
                        log.Warn("failed to import attachment: " + att.FileName + " - " + attachmentEx.Message);
                        // ignore errors, migrate next attachment
                    }
                }
            }
            catch (Exception attachmentOuterEx)
            {
                // Errors outside the per-file loop, such as in the user lookup, skip all remaining
                // attachments of this event but not the event.
                log.Error("failed to import attachements: " + iCalItem.Id + " - " + attachmentOuterEx.Message);
                //ignore errors, continue with next event.
            }
        }

        /// <summary>
        /// Builds the in-memory Drive document for one attachment. The hashed id serves as both Id
        /// and OriginalLocation, and the file bytes are carried in memory rather than read from a
        /// path.
        /// </summary>
        private InternalDocument CreateDocumentFill(ItemAttachment attachment,
                                                    List<AclItem> userAcl,
                                                    string attachId)
        {
            var document = new InternalDocument(this.config, this.LegacyUserId);
            document.Id = attachId;
            document.Title = attachment.FileName;
            document.FileName = attachment.FileName;
            document.FileSize = attachment.Content.Length;
            document.FileBytes = attachment.Content;
            document.AclList = userAcl;
            document.OriginalLocation = attachId;
            document.StreamType = DocumentLocationType.CloudStorage;
            return document;
        }

        /// <summary>
        /// Joins the five values with hyphens and returns their SHA1, so the id depends only on
        /// these fields.
        /// </summary>
        private string CreateAttachmentId(string title, string fromAddress, string startDate, string fileName, long length)
        {
            return mireza.Common.StringUtil.SHA1(
                string.Format("{0}-{1}-{2}-{3}-{4}", title,
                fromAddress,
                startDate,
                fileName,
                length)
            );
        }

        /// <summary>
        /// Sends one chunk. Items that RecurrenceCheck marks as non-recurring go through the batch
        /// API, or one by one when UseAlternateCalendarImport is set. Recurring items always go one
        /// by one without replace, which triggers the RDATE and EXDATE repair. All results are
        /// reported in one call.
        /// </summary>
        private void SaveMigratedEvents(List<GoogleAppointment> gItems,
            IDbAccess dbAccess, UserStatistics stats, string eventCalGoogleId,
            long attachmentsTotalSize)
        {
            log.Debug(string.Format(@"Sending batch with {0} items to '{1}'",
                gItems.Count, eventCalGoogleId));
            var batchResult = new List<BatchResult>();

            // Alternate Import calendar items with recurrence rules due to a 409 error
            if (this.config.UseAlternateCalendarImport)
            {
                // Import Caledar items without recurrence rules
                batchResult.AddRange(BatchImportAlternate(
                    gItems.Where(x => RecurrenceCheck(x.EntryV3.Recurrence)).ToList(),
                    eventCalGoogleId, true));
            }
            else
            {
                // Import Caledar items without recurrence rules
                batchResult.AddRange(BatchImportEventItems(
                    gItems.Where(x => RecurrenceCheck(x.EntryV3.Recurrence)).ToList(),
                    eventCalGoogleId));
            }

            // Import Caledar items with recurrence rules
            batchResult.AddRange(BatchImportAlternate(
                gItems.Where(x => !RecurrenceCheck(x.EntryV3.Recurrence)).ToList(),
                eventCalGoogleId, false));

            // The single import message carries the first result's id and the chunk's total
            // attachment size. First is safe only because callers pass non-empty chunks and each
            // item yields a result.
            ItemResultsHelper.ProcessResults(config, dbAccess, stats,
                batchResult.ToArray(),
                MessageType.Migrated,
                new IImportMessage[] {
                            new ImportMessageBase(
                                batchResult.First().Id, attachmentsTotalSize) },
                            LegacyUserId, true);
        }

        /// <summary>
        /// Returns true when there is nothing to expand, that is, no line starting with RRULE or
        /// EXDATE. For example, a recurrence holding only RDATE lines returns true and takes the
        /// non-recurring path.
        /// </summary>
        private bool RecurrenceCheck(IList<string> recurrence)
        {
            if (recurrence == null || recurrence.Count == 0) return true;
            if (recurrence.Count(x => x.StartsWith("RRULE") || x.StartsWith("EXDATE")) > 0) return false;
            return true;
        }

        /// <summary>
        /// Queues one Import or Update request per item into a single BatchRequest. Each response
        /// callback turns into a BatchResult. Duplicate, 403, 500 and 503 responses are retried
        /// singly through BatchImportAlternate with replace, and any other error becomes code 500.
        /// </summary>
        private BatchResult[] BatchImportEventItems(List<GoogleAppointment> items, string calGoogleId)
        {
            if (items.Count == 0)
            {
                return new BatchResult[] { };
            }

            var batchResult = new List<BatchResult>();
            var googleClient = this.services.Calendar(this.GoogleUserId);
            // The batch is bound to the user's Calendar client, and the product version is added
            // to the application name.
            var batch = new BatchRequest(googleClient, "mireza.Migration/" + this.config.ProductVersion);
            foreach (var item in items)
            {
                IClientServiceRequest req = null;
                // A cancelled copy is revived only when its ICalUID also matches; otherwise the
                // event is imported as new.
                if (this.migratedCanceledEvents.ContainsKey(item.Guid) && this.migratedCanceledEvents[item.Guid].ICalUID == item.EntryV3.ICalUID)
                {
                    // Reviving sets status to confirmed, reuses the existing Google id and takes
                    // its sequence from the cancelled copy. A copy without a sequence gives 1.
                    item.EntryV3.Status = "confirmed";
                    item.EntryV3.Id = this.migratedCanceledEvents[item.Guid].Id;
                    if (this.migratedCanceledEvents[item.Guid].Sequence.HasValue)
                    {
                        item.EntryV3.Sequence = this.migratedCanceledEvents[item.Guid].Sequence++;
                    }
                    else
                    {
                        item.EntryV3.Sequence = 1;
                    }
                    var req1 = googleClient.Events.Update(item.EntryV3, calGoogleId, this.migratedCanceledEvents[item.Guid].Id);
                    req1.ETagAction = global::Google.Apis.ETagAction.Ignore;
                    // Updating the revived event sends no notifications to attendees.
                    req1.SendNotifications = false;
                    req1.SupportsAttachments = true;
                    req = req1;
                }
                else
                {
                    var req1 = googleClient.Events.Import(item.EntryV3, calGoogleId);
                    req1.ETagAction = global::Google.Apis.ETagAction.Ignore;
                    req1.SupportsAttachments = true;
                    req = req1;
                }
                // The callback index i is the item's position in queue order, which matches items,
                // so it maps each response back to its appointment Guid.
                batch.Queue<Event>(req,
                    (content, error, i, httpResponse) =>
                    {
                        var result = new BatchResult();
                        result.Id = items[i].Guid;
                        switch (httpResponse.StatusCode)
                        {
                            case System.Net.HttpStatusCode.OK:
                                log.Debug($"[{result.Id}]: " + "batch item migrated => deleting temp file.");
                                result.Code = 200;
                                result.Reason = "Migrated";
                                break;

                            // something went wrong.
                            case System.Net.HttpStatusCode.BadRequest:
                                // Only a BadRequest whose errors include the reason "duplicate"
                                // falls back to a single import; other BadRequests fail the item.
                                if (error.Errors != null && error.Errors.Any(x => "duplicate".Equals(x.Reason)))
                                {
                                    result = this.BatchImportAlternate(calGoogleId, items[i], result, true);
                                }
                                else
                                {
                                    log.Warn($"[{result.Id}]: " + "Can't migrate batch item! - " + error.Message);
                                    result.Code = 500;
                                    result.Reason = error.Message;
                                }
                                break;

                            // to many request
                            case System.Net.HttpStatusCode.Forbidden:
                                result = this.BatchImportAlternate(calGoogleId, items[i], result, true);
                                break;

                            case System.Net.HttpStatusCode.InternalServerError:
                            case System.Net.HttpStatusCode.ServiceUnavailable:
                                result = this.BatchImportAlternate(calGoogleId, items[i], result, true);
                                break;

                            default:
                                log.Warn($"[{result.Id}]: " + "Can't migrate batch item! - " + error.Message);
                                result.Code = 500;
                                result.Reason = error.Message;
                                break;
                        }
                        batchResult.Add(result);
                    });
            }
            // The whole batch runs under the retry executor. Results collected by the callbacks
            // are returned once the batch completes.
            return this.batchExecutor.Execute(() =>
            {
                try
                {
                    batch.ExecuteAsync().Wait();
                    return batchResult.ToArray();
                }
                catch (Exception e)
                {
                    // A Google API error is passed to the shared helper and then rethrown, leaving
                    // the retry decision to the executor. Any other exception is wrapped as
                    // NonRetryableException and stops the retries.
                    if (e.InnerException is global::Google.GoogleApiException)
                    {
                        GoogleExtensionHelpers.HandleGoogleApiException(e.InnerException);
                        throw;
                    }

                    throw new NonRetryableException("Error while executing batch request.", e);
                }
            }, "Batch-ImportEventItems");
        }

        /// <summary>
        /// This method is used when an event has a legacy recurrence that can't be imported
        /// via the import API in a batch. The records are added one at a time.
        /// </summary>
        /// <param name="items"></param>
        /// <param name="calGoogleId"></param>
        /// <returns></returns>
        private BatchResult[] BatchImportAlternate(List<GoogleAppointment> items, string calGoogleId, bool replace)
        {
            if (items.Count == 0)
            {
                return new BatchResult[] { };
            }

            var batchResult = new List<BatchResult>();

            foreach (var item in items)
            {
                var result = new BatchResult();
                result.Id = item.Guid;
                result = this.BatchImportAlternate(calGoogleId, item, result, replace);
                batchResult.Add(result);
            }
            return batchResult.ToArray();
        }

        /// <summary>
        /// Imports one event by Patch or Import and returns result with code 200 or, on any
        /// exception, 500 with the message. With useReplace false, it also repairs recurrence: the
        /// series is imported with only its first RRULE, and each RDATE instance is then patched or
        /// deleted. The depth parameter is not read here.
        /// </summary>
        private BatchResult BatchImportAlternate(string calGoogleId, GoogleAppointment item, BatchResult result, bool useReplace, int depth = 0)
        {
            try
            {
                log.Debug("Importing appt: {0} into {1}. Replace: {2}", item.Guid, calGoogleId, useReplace);
                if (false == useReplace)
                {
                    Event newEvent = null;
                    // Only the first RRULE line is kept for the series; the other recurrence lines
                    // are turned into date lists by GetExceptionDates.
                    var firstRecurrence = item.EntryV3.Recurrence.FirstOrDefault(x => x.StartsWith("RRULE"));
                    List<DateTime> exDates = new List<DateTime>(),
                                   rDates = new List<DateTime>();
                    List<string> newRec = new List<string>();
                    mireza.Common.ICalHelper.GetExceptionDates(item.EntryV3.Recurrence,
                        ref exDates, ref rDates, ref newRec);

                    // With no RRULE and a non-empty rewritten list, the event is imported with
                    // that list and no instance repair runs.
                    if (string.IsNullOrEmpty(firstRecurrence) && newRec.Count > 0)
                    {
                        item.EntryV3.Recurrence = newRec;
                        this.GetMigratedEvent(calGoogleId, item);
                    }
                    else
                    {
                        log.Debug($"[{item.Guid}]: import recurring event first");
                        item.EntryV3.Recurrence = new List<string>() { firstRecurrence };

                        newEvent = this.GetMigratedEvent(calGoogleId, item);

                        // Each RDATE is looked up as an instance of the new series; a 404 returns
                        // null and is only logged. While exDates remain, the found instance is
                        // moved to the first remaining exDate, keeping its duration, and that
                        // exDate is used up. Otherwise the instance is deleted. For example,
                        // rDates [d1, d2] with exDates [e1] move d1 to e1 and delete d2.
                        foreach (var d in rDates)
                        {
                            log.Debug($"[{item.Guid}]: import rDate {d}");
                            var instanceRequest = this.services.Calendar(this.GoogleUserId)
                               .Events.Instances(calGoogleId, newEvent.Id);
                            instanceRequest.OriginalStart = DateTimeUtility.GetRFC3339String(d);
                            var ev = instanceRequest.ExecuteWithRetry(this.config, new List<HttpStatusCode> { HttpStatusCode.NotFound }, ReturnBehaviour.Null, newEvent.Id);

                            if (null != ev && null != ev.Items && ev.Items.Count > 0)
                            {
                                var existingEvent = ev.Items[0];
                                if (exDates.Count > 0)
                                {
                                    log.Debug($"[{item.Guid}]: restoring instance for {d} to {exDates[0]}");
                                    var patchedEvent = new Event
                                    {
                                        Start = new EventDateTime()
                                        {
                                            DateTime = exDates[0],
                                        },
                                        End = new EventDateTime()
                                        {
                                            DateTime = exDates[0] + (existingEvent.End.DateTime - existingEvent.Start.DateTime),
                                        }
                                    };
                                    this.services.Calendar(this.GoogleUserId)
                                        .Events.Patch(patchedEvent, calGoogleId, existingEvent.Id)
                                        .ExecuteWithRetry(config);

                                    // already restored, remove entries
                                    exDates.RemoveAt(0);
                                }
                                else
                                {
                                    log.Debug($"[{item.Guid}]: deleting rDate's instance {d}");
                                    this.services.Calendar(this.GoogleUserId)
                                        .Events.Delete(calGoogleId, existingEvent.Id)
                                        .ExecuteWithRetry(config);
                                }
                            }
                            else
                            {
                                log.Warn($"[{item.Guid}]: ExDate / RDate {d} not found!");
                            }
                        }
                    }
                }
                else
                {
                    // With replace, the event is sent as it is: a cancelled copy is patched, and
                    // anything else is imported.
                    this.GetMigratedEvent(calGoogleId, item);
                }
                log.Debug($"[{item.Guid}]: Can migrate batch item!");
                result.Code = 200;
                result.Reason = "Migrated";
            }
            catch (Exception e)
            {
                log.Warn($"[{item.Guid}]: Can't migrate batch item! - " + e.Message);
                result.Code = 500;
                result.Reason = e.Message;
            }
            return result;
        }

        /// <summary>
        /// Revives a cancelled Google copy by patching it to confirmed, matched by Guid alone;
        /// otherwise it imports a new event. Returns the event as stored by Google, whose Id is
        /// used for instance lookups.
        /// </summary>
        private Event GetMigratedEvent(string eventCalGoogleId, GoogleAppointment item)
        {
            if (this.migratedCanceledEvents.ContainsKey(item.Guid))
            {
                item.EntryV3.Status = "confirmed";
                return this.services.Calendar(this.GoogleUserId).Events.Patch(item.EntryV3, eventCalGoogleId,
                    this.migratedCanceledEvents[item.Guid].Id).ExecuteWithRetry(config);
            }
            else
            {
                return this.services.Calendar(this.GoogleUserId).Events.Import(item.EntryV3, eventCalGoogleId)
                    .ExecuteWithRetry(config);
            }
        }

        /// <summary>
        /// Only the name and, when present, the time zone are copied; a calendar without TzId is
        /// created with Google's default zone.
        /// </summary>
        private static global::Google.Apis.Calendar.v3.Data.Calendar ConvertToGoogleCalendar(InternalCalendar cal)
        {
            var result = new global::Google.Apis.Calendar.v3.Data.Calendar();

            result.Summary = cal.Name;
            if (!String.IsNullOrEmpty(cal.TzId))
            {
                result.TimeZone = cal.TzId;
            }
            return result;
        }

        /// <summary>
        /// Adds one sharing rule per non-empty entry in SharedUsers. Each entry is parsed by
        /// SharedUser.FromString, and a null result is ignored.
        /// </summary>
        private void CreateCalendarPermissions(InternalCalendar cal,
            CalendarListEntry createdCal)
        {
            log.Debug("Calendar has {0} shared users, calendar Google Id: {1}",
                cal.SharedUsers.Count, createdCal.Id);

            foreach (var user in cal.SharedUsers)
            {
                if (!String.IsNullOrEmpty(user))
                {
                    CreateCalendarAcl(SharedUser.FromString(user), createdCal, false);
                }
            }
        }

        /// <summary>
        /// Inserts one ACL rule on the created calendar. With domain set, the rule grants the whole
        /// GMailDomain read access; otherwise it grants one user the role from
        /// GetGooglePermissionLevel.
        /// </summary>
        private void CreateCalendarAcl(SharedUser item,
            CalendarListEntry createdCal, bool domain)
        {
            if (item == null)
            {
                return;
            }

            AclRule acl;
            if (domain)
            {
                acl = new AclRule
                {
                    Scope = new AclRule.ScopeData()
                    {
                        Type = "domain",
                        Value = this.config.GMailDomain
                    },
                    Role = "reader"
                };
            }
            else
            {
                var emailAddress = item.EmailAddress;
                // The shared user's address is mapped back with reverse domain replacement before
                // it is compared and used as the rule's scope.
                mireza.Migration.Core.DomainReplacer.ReplaceDomainAddreses(ref emailAddress, mireza.Migration.Core.DomainReplacementType.REVERSE, this.config, null);

                // Skip assign Google Calendar back to its owner. When re-migrate a google calendar back, in first migration process, google has added its temporary owner into the ACL list of shared users, the following code check if the ACL user is the calendar owner or not. The ACL permission will be dropped.
                if (String.Equals(emailAddress, this.GoogleUserId))
                {
                    log.Debug("Skip grant access to calendar: {0}, since the ACL user is the temporary calendar owner!", emailAddress);
                    return;
                }

                acl = new AclRule
                {
                    Scope = new AclRule.ScopeData()
                    {
                        Type = "user",
                        Value = emailAddress
                    },
                    Role = this.GetGooglePermissionLevel(item)
                };
            }

            try
            {
                log.Debug("inserting ACL rule: " + JsonConvert.SerializeObject(acl) + "...");
                // Sending of sharing notifications follows SendCalendarSharingNotifications.
                var aclReq = this.services.Calendar(this.GoogleUserId)
                    .Acl.Insert(acl, createdCal.Id);
                aclReq.SendNotifications = this.config.SendCalendarSharingNotifications;
                // A 409 Conflict returns null instead of throwing, so an already existing rule
                // does not count as an error.
                aclReq.ExecuteWithRetry(this.config,
                    new List<HttpStatusCode> { HttpStatusCode.Conflict },
                    ReturnBehaviour.Null);
                log.Debug("...ACL inserted.");
            }
            catch (Exception e)
            {
                // Failures are only logged as warnings with the combined messages, so one bad rule
                // does not stop the rest of the calendars.
                var message = new StringBuilder();
                message.Append(e.Message);
                if (e.InnerException != null)
                {
                    message.Append(':');
                    message.Append(e.InnerException.Message);
                }
                log.Warn(e, "Authentication Method maybe wrong for Primary Calendar: {0}, id={1}: {2}",
                    createdCal.Summary, createdCal.Id, message);
            }
        }

        /// <summary>
        /// Maps the user's rights to a Google ACL role, checking the highest level first. A mask
        /// holding all RIGHTS_ALL bits, or the Owner level, gives "owner". Edit bits, or the Editor
        /// or ReadWrite level, give "writer". For example, a mask with both read and edit bits
        /// returns "writer". Anything unmatched falls back to "reader".
        /// </summary>
        private string GetGooglePermissionLevel(SharedUser item)
        {
            // Owner
            if ((item.SecurityMask & InternalCalendar.RIGHTS_ALL) == InternalCalendar.RIGHTS_ALL ||
                    item.PermissionLevel == CalendarPermissionLevel.Owner)
            {
                return "owner";
            }

            // Writer
            if ((item.SecurityMask & InternalCalendar.RIGHTS_EDIT) == InternalCalendar.RIGHTS_EDIT ||
                    item.PermissionLevel == CalendarPermissionLevel.Editor ||
                    item.PermissionLevel == CalendarPermissionLevel.ReadWrite)
            {
                return "writer";
            }

            // Reader
            if ((item.SecurityMask & InternalCalendar.RIGHTS_READ) == InternalCalendar.RIGHTS_READ)
            {
                return "reader";
            }

            // Freebusy
            if ((item.SecurityMask & InternalCalendar.RIGHTS_FREE_BUSY) ==
                                        InternalCalendar.RIGHTS_FREE_BUSY)
            {
                return "freeBusyReader";
            }
            return "reader";
        }
        #endregion "Public Utility Functions"

    }
}
