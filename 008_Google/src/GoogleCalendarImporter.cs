/*
 * Moves migrated calendars and their appointments from a local store into Google Calendar for one
 * user or shared mailbox. CreateCalendars or ReloadCalendarList first fills a name-keyed cache of
 * Google calendars. ProcessCalendars then imports appointments only into calendars found in that
 * cache, and ProcessResourceCalendar does the same for a resource calendar looked up by user. For
 * each target calendar, the existing Google events are read into two legacy-id caches, so items
 * already present are skipped and cancelled ones are revived in place. New events are buffered
 * into batches, split by whether they carry an RRULE, sent as a batch request or as single calls,
 * and their results are handed to ItemResultsHelper.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Google;
using Google;
using Google.Apis;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Requests;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

/// <summary>
///     Imports Calendar items into Google.
/// </summary>
internal sealed partial class GoogleCalendarImporter : IGoogleCalendarImporter
{
    private static readonly Logger Log = LogManager.GetLogger("GoogleCalendarImporter");

    /// <summary>
    /// Address used for every Google Calendar call: the shared mailbox's own address when the user
    /// is a shared mailbox, otherwise the admin account name from the configuration.
    /// </summary>
    private readonly string _importAddress;
    /// <summary>
    /// Import set name; it keys every local database query and is passed to each internal item
    /// object that gets loaded.
    /// </summary>
    private readonly string _importName;

    private readonly GoogleServiceFactory _googleServiceFactory;
    private readonly UserConfiguration _user;
    private readonly GoogleAdminService _googleAdminService;
    private readonly Configuration _configuration;
    /// <summary>
    /// Runs ProcessBatch for ProcessEventsInBatch. The single-event calls elsewhere use
    /// ExecuteWithRetry instead.
    /// </summary>
    private readonly IRetryExecuter _retryExecuter;

    /// 
    /// Caches of the items that new Event Items can be overwritten
    /// 
    private readonly Dictionary<string, Event> _existingLegacyIdEventItemsCache =
        new Dictionary<string, Event>();
    /// <summary>
    /// Holds existing Google events whose status is "cancelled", keyed like the live cache by
    /// legacy id or export tag value. InsertEvent and ProcessEventsInBatch use it to bring such an
    /// event back under its old Id instead of importing a second copy.
    /// </summary>
    private readonly Dictionary<string, Event> _existingLegacyIdCancelledEventItemsCache =
        new Dictionary<string, Event>();

    /// 
    /// Cache of calendars either created or imported
    /// 
    private readonly Dictionary<string, CalendarListEntry> _calendarCache =
        new Dictionary<string, CalendarListEntry>();

    /// <summary>
    /// Maps a local calendar SourceId to the Google calendar Id it was created or matched as. It is
    /// filled by CreateCalendars and handed to GoogleAppointmentMapper.ToGoogleEvent for each
    /// appointment.
    /// </summary>
    private readonly Dictionary<string, string> sourceIdToGoogleIdCache =
        new Dictionary<string, string>();

    /// <summary>
    /// Creates a <see cref="GoogleCalendarImporter" /> migrator
    /// </summary>
    /// <param name="configuration">The global migration configuration</param>
    /// <param name="user">The single user configuration</param>        
    /// <param name="googleAdminService">
    ///     Google Admin Service Prevents creating multiple SDK instance
    ///     for multithreading
    /// </param>
    public GoogleCalendarImporter(Configuration configuration,
                                  UserConfiguration user,
                                  GoogleAdminService googleAdminService)
    {
        _configuration = configuration;
        _user = user;
        _googleAdminService = googleAdminService;

        // Shared mailboxes are addressed by their own address; any other user type is reached
        // through the admin account name.
        if (user.ObjectType.Equals(UserType.SharedMailbox))
        {
            _importAddress = GoogleAddressUtil.GetEmail(user, _configuration);
        }
        else
        {
            _importAddress = _configuration.GMailAdminName;
        }

        _importName = user.ImportName;

        _googleServiceFactory = new GoogleServiceFactory(_configuration);

        _retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(_configuration.GMailRetryCount, 120000, 10000));
    }

    /// <see cref="IGoogleCalendarImporter.ReloadCalendarList" />
    public void ReloadCalendarList(bool shouldImpersonateEntity)
    {
        // Refills the calendar cache, passing the flag on to the service factory. Entries with the
        // same key are overwritten, and none are removed.
        GetAndCacheExistingCalendarIdsAndSettings(shouldImpersonateEntity);
    }

    /// <see cref="IGoogleCalendarImporter.CreateCalendars" />
    public void CreateCalendars(UserStatistics stats)
    {

        try
        {
            stats.UpdateStatus(MigrationStatuses.MigratingCalendars, MigrationState.Running);
            Log.Debug("Creating Calendars");
            // Get names of existing Calendars
            GetAndCacheExistingCalendarIdsAndSettings(impersonate: false);

            // Each row returned by the unprocessed-selection query for this import name is loaded
            // into a fresh InternalCalendar by its id.
            var dbAccess = DbAccessFactory.Create(_configuration, typeof(InternalCalendar), _importName, true);

            foreach (var entry in dbAccess.GetEntries(SqlQuerySelectUnprocessed, _importName))
            {
                var intCal = new InternalCalendar(_configuration, _importName);

                intCal.Load(entry.Id);

                // Calendars are matched by name only: a Google calendar whose cached key equals
                // the local name is reused, so a second run does not create a duplicate. After an
                // insert, the CalendarList entry is read back because the cache stores list
                // entries, not Calendar objects.
                if (!_calendarCache.ContainsKey(intCal.Name))
                {
                    Log.Debug("Processing Calendar: " + intCal.Name + " (might be created or cached)");
                    var calendar = ToCalendar(intCal);

                    calendar = _googleServiceFactory.Calendar(_importAddress).Calendars.Insert(calendar)
                        .ExecuteWithRetry(_configuration);

                    _calendarCache[intCal.Name] = _googleServiceFactory.Calendar(_importAddress).CalendarList
                        .Get(calendar.Id).ExecuteWithRetry(_configuration);
                }

                // Calendars without a SourceId are not added to the map given to the appointment
                // mapper.
                if (!string.IsNullOrEmpty(intCal.SourceId))
                {
                    // Dictionary.Add throws on a SourceId that was already added. The catch below
                    // turns that into a BatchException, ending the loop for all remaining
                    // calendars.
                    sourceIdToGoogleIdCache.Add(intCal.SourceId, _calendarCache[intCal.Name].Id);
                }

                // ACLs are applied on every pass, for reused calendars as well as new ones. SetACL
                // treats a Conflict reply as not an error.
                if (_configuration.MigrateCalendarACLs)
                {
                    SetCalenderAcls(intCal, _calendarCache[intCal.Name]);
                }
            }
        }
        catch (Exception ex)
        {
            // Joins the outer and, when present, the inner exception message with a colon, so the
            // text of a wrapped API error is kept in the log and in the thrown BatchException.
            var sb = new StringBuilder();
            sb.Append(ex.Message);
            if (ex.InnerException != null)
            {
                sb.Append(':');
                sb.Append(ex.InnerException.Message);
            }
            Log.Error(ex, $"A problem occured while creating calendars: ({sb})");
            throw new BatchException($"A problem occured while creating calendars: ({sb})", ex);
        }
    }

    /// <see cref="IGoogleCalendarImporter.ProcessCalendars" />
    public void ProcessCalendars(UserStatistics stats)
    {
        // Expects the calendar cache to be filled already by CreateCalendars or
        // ReloadCalendarList. A calendar whose name is not cached gets no appointments imported.
        var dbAccess = DbAccessFactory.Create(_configuration, typeof(InternalCalendar), _importName, true);

        foreach (var entry in dbAccess.GetEntries(SqlQuerySelectUnprocessed, _importName))
        {
            var intCal = new InternalCalendar(_configuration, _importName);
            intCal.Load(entry.Id);
            if (_calendarCache.ContainsKey(intCal.Name))
            {
                // The primary Google calendar is cached under InternalCalendar.MAIN_CALENDAR by
                // GetAndCacheExistingCalendarIdsAndSettings, so this flag is set only for that
                // entry.
                var isMainCalendar = intCal.Name.Equals(InternalCalendar.MAIN_CALENDAR);

                var timeZone = _calendarCache[intCal.Name].TimeZone;

                // A null or empty Google time zone falls back to GoogleImportDefaultTimezone
                // before the appointments are mapped.
                if (timeZone == null || "".Equals(timeZone))
                {
                    timeZone = _configuration.GoogleImportDefaultTimezone;
                }

                ProcessAppointmentsForCalendar(stats, _calendarCache[intCal.Name].Id, intCal.Name,
                    timeZone, isMainCalendar);
            }

            // The local calendar row is deleted unless RetainLocalData is set, whether or not its
            // calendar was found in the cache.
            if (!_configuration.RetainLocalData)
            {
                dbAccess.Delete(entry.Id);
            }
        }
    }

    /// <see cref="IGoogleCalendarImporter.ProcessResourceCalendar" />
    public void ProcessResourceCalendar(UserStatistics stats)
    {
        Log.Debug("ProcessResourceCalendar...");
        var resourceIdHelper = new GoogleCalendarResourceService(_configuration, _configuration.GMailAdminName);

        // The resource calendar is looked up by import name through a resource service bound to
        // the admin account.
        var resourceCalendarId = resourceIdHelper.GetCalendarResourceIdForUser(_importName);
        Log.Debug("...Resource Calendar Id: " + resourceCalendarId);

        // A missing resource calendar stops the run with a BatchException rather than importing
        // into some other calendar.
        if (resourceCalendarId == null)
        {
            Log.Warn("Did not find resource calendar id");
            throw new BatchException("Well-Known Calendar 'di=resource-calendar' does not exist.");
        }
        Log.Debug("CALENDAR ID RESOLVED TO " + resourceCalendarId);

        // get the calendar settings to determine the timezone
        var calendar = _googleServiceFactory.Calendar(_importAddress).Calendars.Get(resourceCalendarId)
            .ExecuteWithRetry(_configuration);

        Log.Debug($"CALENDAR DETAILS FOR {resourceCalendarId}: {JsonConvert.SerializeObject(calendar)}");
        // Resource appointments are read from the local store under the MAIN_CALENDAR source name
        // and mapped as the main calendar. They use the Google calendar's own time zone, with no
        // fallback to the configured default.
        ProcessAppointmentsForCalendar(stats, resourceCalendarId, InternalCalendar.MAIN_CALENDAR,
            calendar.TimeZone,
            true);
    }

    /// <summary>
    ///     Gets a list of al Calendar Names already existing
    /// </summary>
    private void GetAndCacheExistingCalendarIdsAndSettings(bool impersonate)
    {
        // Pages through the calendar list by copying each response's NextPageToken into the
        // request. The loop ends when the token is null or empty, or when a response is null.
        var request = _googleServiceFactory.Calendar(_importAddress, impersonate).CalendarList.List();
        do
        {
            var response = request.ExecuteWithRetry(_configuration);

            if (response != null)
            {
                request.PageToken = response.NextPageToken;
                if (response.Items != null && response.Items.Any())
                {
                    foreach (var calendarListEntry in response.Items)
                    {
                        var summaryName = calendarListEntry.Summary;
                        // A calendar whose summary is literally MAIN_CALENDAR is skipped, so it
                        // cannot take the key reserved for the primary calendar.
                        if (summaryName != null && summaryName.Equals(InternalCalendar.MAIN_CALENDAR))
                        {
                            Log.Debug("Skipping Main Calendar");
                            continue;
                        }

                        // The primary calendar is keyed as MAIN_CALENDAR whatever its summary, and
                        // the others are keyed by summary. When two calendars share a summary,
                        // only the one listed last stays in the cache.
                        var calId = (calendarListEntry.Primary.HasValue && calendarListEntry.Primary.Value)
                            ? InternalCalendar.MAIN_CALENDAR
                            : calendarListEntry.Summary;

                        _calendarCache[calId] = calendarListEntry;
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
    /// Reads every event of calendar cId, including deleted ones because ShowDeleted is set, and
    /// files each one carrying an identifier property into the live or cancelled cache. The private
    /// PROP_LEGACY_ID property wins over the shared ExportTag property when both exist, and events
    /// with neither are ignored. Entries are set by key, so a later event with the same value
    /// replaces an earlier one.
    /// </summary>
    private void GetExistingCalendarItems(string cId)
    {
        var request = _googleServiceFactory.Calendar(_importAddress).Events.List(cId);

        request.AlwaysIncludeEmail = true;
        request.ShowDeleted = true;
        do
        {
            var eventResult = request.ExecuteWithRetry(_configuration);
            if (eventResult != null)
            {
                request.PageToken = eventResult.NextPageToken;
                if ((eventResult.Items != null) && eventResult.Items.Any())
                {
                    foreach (var e in eventResult.Items)
                    {
                        // this could happen if is a legacy added item.
                        if (e.ExtendedProperties == null)
                        {
                            continue;
                        }

                        var propkeyValue = new KeyValuePair<string, string>();

                        if ((e.ExtendedProperties.Private__ != null) &&
                            e.ExtendedProperties.Private__.ContainsKey(CalendarResource.PROP_LEGACY_ID))
                        {
                            // After the ContainsKey test, the pair is fetched case-insensitively
                            // to read its value, which becomes the cache key.
                            propkeyValue = e.ExtendedProperties.Private__.FirstOrDefault(x =>
                                string.Equals(x.Key, CalendarResource.PROP_LEGACY_ID,
                                    StringComparison.InvariantCultureIgnoreCase));
                        }
                        else if ((e.ExtendedProperties.Shared != null) &&
                                 e.ExtendedProperties.Shared.ContainsKey(GoogleAppointmentMapper.ExportTag))
                        {
                            propkeyValue = e.ExtendedProperties.Shared.FirstOrDefault(x =>
                                string.Equals(x.Key, GoogleAppointmentMapper.ExportTag,
                                    StringComparison.InvariantCultureIgnoreCase));
                        }

                        // A default KeyValuePair has a null key and value, so equality with it
                        // means neither identifier property was found.
                        if (!propkeyValue.Equals(new KeyValuePair<string, string>()))
                        {
                            // With ShowDeleted set, deleted events come back with status
                            // "cancelled". Keeping them apart lets later imports reuse their ids
                            // instead of adding duplicates.
                            if ("cancelled".Equals(e.Status))
                            {
                                _existingLegacyIdCancelledEventItemsCache[propkeyValue.Value] = e;
                            }
                            else
                            {
                                _existingLegacyIdEventItemsCache[propkeyValue.Value] = e;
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
    /// True only when the appointment has a non-empty LegacyId matching a live, non-cancelled
    /// Google event. Matches in the cancelled cache do not count, so those appointments are
    /// imported again.
    /// </summary>
    private bool DoesAppointmentAlreadyExist(InternalAppointment entry)
    {
        return !string.IsNullOrEmpty(entry.LegacyId) && _existingLegacyIdEventItemsCache.ContainsKey(entry.LegacyId);
    }

    /// <summary>
    /// Reads the existing events for calId, then walks the local appointments whose sourceId column
    /// equals name. Appointments that load, fall in the configured date range and are not already
    /// in Google are mapped and buffered. The buffer is flushed when it reaches GMailMaxBatchCount
    /// and once more at the end. Example: with a batch count of 50 and 120 new appointments,
    /// FlushData runs with 50, 50 and then 20 events.
    /// </summary>
    private void ProcessAppointmentsForCalendar(UserStatistics stats, string calId, string name, string timeZone,
        bool isMainCalendar)
    {
        Log.Debug("ProcessAppointmentsForCalendar...");
        GetExistingCalendarItems(calId);
        var dbAccess = DbAccessFactory.Create(_configuration, typeof(InternalAppointment), _importName, true);
        var entries = dbAccess.GetEntries(SqlQuerySelectUnprocessed, _importName, "sourceId", name);
        var internalAppointmentEvents = new List<GoogleAppointmentMapper>();

        // Sum of attachment sizes for the current buffer only. It is reset after each flush and
        // reported with that batch.
        long totalBytes = 0;
        for (var i = 0; i < entries.Length; i++)
        {
            // Checked before each appointment, so a stop request aborts mid-calendar with a
            // BatchException and leaves the current buffer unsent.
            if (Controller.Stop)
            {
                throw new BatchException("Migration was stopped.");
            }

            var intApp = new InternalAppointment(_configuration, _importName);
            if (intApp.Load(entries[i].Id) && AppointmentFilter.CheckAppointmentDateIsInRange(_configuration, intApp))
            {
                // check if appoinment identical appointments already exists in Google Calendar
                if (_existingLegacyIdEventItemsCache.ContainsKey(intApp.Id) ||
                    DoesAppointmentAlreadyExist(intApp))
                {
                    // Appointments already present are still passed to ItemResultsHelper, with
                    // code 201 and a reason naming their start date and title.
                    ItemResultsHelper.ProcessResults(_configuration, dbAccess, stats,
                        new[]
                        {
                            new BatchResult(intApp.Id, 201, "The resource has been created.",
                                $"Appointment for {intApp.StartDate}: {intApp.Title} exists already.")
                        },
                        MessageType.Error, new[] { new ImportMessageBase(intApp.Id, 0) },
                        _importName, false);
                }
                else
                {
                    var lEvent = GoogleAppointmentMapper.ToGoogleEvent(_configuration, _user, intApp, calId, timeZone,
                        isMainCalendar, sourceIdToGoogleIdCache);
                    // Attachments are uploaded before the event is buffered, so their links are
                    // part of the event when it is sent.
                    if (_configuration.MigrateGoogleApointmentAttachments && (intApp.Attachments.Count > 0))
                    {
                        CreateAssociatedAttachments(stats, intApp, ref totalBytes, lEvent);
                    }
                    internalAppointmentEvents.Add(lEvent);
                    // The buffer grows by one item at a time, so it reaches the batch size
                    // exactly, then is flushed and replaced with an empty list.
                    if (internalAppointmentEvents.Count == _configuration.GMailMaxBatchCount)
                    {
                        FlushData(internalAppointmentEvents, dbAccess, stats, calId, totalBytes);
                        internalAppointmentEvents = new List<GoogleAppointmentMapper>();
                        totalBytes = 0L;
                    }
                }
            }
        }
        // Sends the remainder. It is skipped when nothing new was buffered, which keeps FlushData
        // from running with an empty list.
        if (internalAppointmentEvents.Count > 0)
        {
            FlushData(internalAppointmentEvents, dbAccess, stats, calId, totalBytes);
        }
    }

    /// <summary>
    /// Uploads each attachment of intApp through DriveDocumentUploader, as the owner or a fallback
    /// address, and adds a link to each uploaded file on the mapped event. Failures never
    /// propagate. A failing attachment is logged and skipped, and any other error is logged and
    /// leaves the event with the attachments added so far.
    /// </summary>
    private void CreateAssociatedAttachments(UserStatistics stats, InternalAppointment intApp,
        ref long totalBytes, GoogleAppointmentMapper lEvent)
    {
        try
        {
            Log.Debug($"MigrateGoogleAppointmentAttachments for {intApp.Id}: {string.Join(",", intApp.Attachments.Select(a => a.FileName))}");
            var googleUploader = new DriveDocumentUploader(_configuration, _user, _googleAdminService, null, false, null, null);
            // Every address in the To list, with its attendee status removed by StringUtil, gets
            // an entry in the uploaded file's ACL.
            var aclForAttachment = intApp.ToList.Select(it => new AclItem { User = StringUtil.StripAttendeeStatusFromRecipient(it) }).ToList();
            Log.Debug($"ACL for attachment: {string.Join(",", aclForAttachment.Select(a => a))}");
            var uploaded = new List<UploadedDocument>();

            // Files are uploaded as the import address when the user owns the appointment;
            // otherwise the organizer's FromAddress is tried first.
            var currentUserEmailAddress = intApp.IsOwner ? _importAddress : intApp.FromAddress;
            Log.Debug($"Owner: {currentUserEmailAddress} Impersonation-Address: {_importAddress}");

            String status = null;
            // uploader checks only for users on it domain (import user has to be copied to shared folder)
            if (!intApp.IsOwner)
            {
                // The organizer address is rewritten to its target domain and must appear in the
                // cached Google user list. If the list is null or lacks the address, uploads fall
                // back to the import address.
                DomainReplacer.ReplaceDomainAddreses(ref currentUserEmailAddress, DomainReplacementType.Default, _configuration);
                // stats.Status is saved before LoadCachedUsers and set again as Running
                // afterwards, so the reported status text survives the user lookup.
                status = stats.Status;
                Log.Debug($"Check {currentUserEmailAddress} in domain folder");
                _googleAdminService.LoadCachedUsers(_importName, out Dictionary<string, string> googleUsers, out var _, googleUploader.onUsersObtained, false);

                stats.UpdateStatus(status, MigrationState.Running);
                if (googleUsers == null || !googleUsers.ContainsKey(currentUserEmailAddress))
                {
                    Log.Debug($"GAP {currentUserEmailAddress} not found replacing with {_importAddress}");
                    currentUserEmailAddress = _importAddress;
                }
            }
            foreach (var attachment in intApp.Attachments)
            {
                try
                {
                    // The id is the SHA1 of title, sender, formatted start date, file name and
                    // byte length joined together. The same attachment on the same appointment
                    // yields the same id on each run, while a different name or size yields a new
                    // one.
                    var filenameCompanion = $"{intApp.Title}{intApp.FromAddress}{intApp.StartDate.ToString("YYYY-MM-DD-HHmmss")}{attachment.FileName}{attachment.Content.Length}";
                    var uploadedOId = calculateObjectHash(filenameCompanion);
                    var uploadedO = getInternalDocument(attachment, aclForAttachment, uploadedId: uploadedOId);
                    Log.Debug($"Uploading {uploadedO.FileName}");
                    googleUploader.UploadDocument(uploadedO, null, stats, uploaded, null, currentUserEmailAddress, false, true, true);
                    // Bytes are added to the batch total only when the migration platform is not
                    // Google.
                    if (_configuration.MigrationPlatform != MigrationPlatformExport.Google)
                    {
                        totalBytes += attachment.Content.Length;
                    }

                    // Add attachment to ICAL data
                    if (lEvent.GetGoogleEvent().Attachments == null)
                    {
                        lEvent.GetGoogleEvent().Attachments = new List<EventAttachment>();
                    }
                    // Takes the newest entry of uploaded as this attachment's result. If the list
                    // is empty, Last throws and the catch below logs the failure and skips the
                    // attachment.
                    var uploadedInfoO = uploaded.Last();
                    lEvent.GetGoogleEvent().Attachments.Add(
                        new EventAttachment
                        {
                            Title = uploadedInfoO.FileName,
                            FileUrl = uploadedInfoO.DocumentUri,
                            FileId = uploadedInfoO.Id
                        }
                    );
                }
                catch (Exception ex)
                {
                    Log.Warn($"Could not import attachment: {attachment.FileName}: {ex.Message}");
                }
            }

        }
        catch (Exception ex)
        {
            Log.Error($"uploadAssociatedAttachments {intApp.Id}: {ex.Message}");
        }
    }

    /// <summary>
    /// Wraps an attachment as an InternalDocument whose Id and OriginalLocation are both the hash
    /// id. It holds the full byte content and the given ACL list.
    /// </summary>
    private InternalDocument getInternalDocument(ItemAttachment attachment, List<AclItem> acl, string uploadedId)
    {
        var tempFile = new InternalDocument(_configuration, _importName)
        {
            Id = uploadedId,
            Title = attachment.FileName,
            FileName = attachment.FileName,
            FileSize = attachment.Content.LongLength,
            FileBytes = attachment.Content,
            AclList = acl,
            OriginalLocation = uploadedId,
            StreamType = DocumentLocationType.CalendarItemAttachment

        };
        return tempFile;
    }

    private string calculateObjectHash(string input)
    {
        return StringUtil.SHA1(input);
    }

    /// <summary>
    /// Splits the buffered events in two by IsCreatingRecurringEvent, so each event lands in
    /// exactly one group. Events without any RRULE line go into a batch request, or into single
    /// calls with useICalUid true when UseAlternateCalendarImport is set. Events with an RRULE go
    /// into single calls that also handle exception dates. All results, plus one byte-count message
    /// tied to the first result's id, go to ItemResultsHelper.
    /// </summary>
    private void FlushData(IEnumerable<GoogleAppointmentMapper> internalAppointmentEvents, IDbAccess dbAccess,
        UserStatistics stats, string sourceId,
        long totalBytes)
    {
        Log.Debug($"Processing {internalAppointmentEvents.Count()} for Calendar {sourceId}");
        var batchResults = new List<BatchResult>();
        if (_configuration.UseAlternateCalendarImport)
        {
            batchResults.AddRange(ProcessNonRecurringInBatch(internalAppointmentEvents.Where(it =>
                IsIrregularRecurringEvent(it)).ToList(), sourceId, true));
        }
        else
        {
            batchResults.AddRange(ProcessEventsInBatch(internalAppointmentEvents.Where(it =>
                IsRegularRecurringEvent(it)).ToList(), sourceId));
        }

        batchResults.AddRange(ProcessNonRecurringInBatch(internalAppointmentEvents.Where(it =>
                !IsCreatingRecurringEvent(it.GetGoogleEvent().Recurrence)).ToList(), sourceId,
            false));

        ItemResultsHelper.ProcessResults(_configuration, dbAccess, stats, batchResults.ToArray(),
            MessageType.Error, new[] { new ImportMessageBase(batchResults.First().Id, totalBytes) },
            _importName, true);
    }

    /// <summary>
    /// Returns true when recurrence is null, empty or has no line starting with "RRULE", and false
    /// when any line does. For example, a list holding only EXDATE lines gives true, while one
    /// containing "RRULE:FREQ=WEEKLY" gives false.
    /// </summary>
    private bool IsCreatingRecurringEvent(IList<string> recurrence)
    {
        if (recurrence == null || recurrence.Count == 0)
        {
            return true;
        }
        if (recurrence.Count(it => it.StartsWith("RRULE")) > 0) return false;
        return true;
    }

    /// <summary>
    /// Builds one Google batch request with an Update or an Import per event, and collects a
    /// BatchResult per reply in the callback. An event whose key matches a cancelled Google event
    /// with the same ICalUID revives that event in place; every other event is imported.
    /// </summary>
    private BatchResult[] ProcessEventsInBatch(List<GoogleAppointmentMapper> events,
        string calendarId)
    {
        if (events.Count == 0)
        {
            return new BatchResult[] { };
        }

        var batchResults = new List<BatchResult>();
        var batch = new BatchRequest(_googleServiceFactory.Calendar(_importAddress), "application/json");

        foreach (var existingEvent in events)
        {
            IClientServiceRequest currentRequest = null;
            if (_existingLegacyIdCancelledEventItemsCache.ContainsKey(existingEvent.GetKey()) &&
                _existingLegacyIdCancelledEventItemsCache[existingEvent.GetKey()].ICalUID ==
                existingEvent.GetGoogleEvent().ICalUID)
            {
                // Example: a cached cancelled event with Sequence 3 is updated with Sequence 3,
                // and the cached copy becomes 4, so a later revive of the same key in this run
                // sends 4. A null sequence sends 1.
                existingEvent.GetGoogleEvent().Status = "confirmed";
                existingEvent.GetGoogleEvent().Id = _existingLegacyIdCancelledEventItemsCache[existingEvent.GetKey()].Id;
                var sequence = _existingLegacyIdCancelledEventItemsCache[existingEvent.GetKey()].Sequence;
                if (sequence != null)
                {
                    existingEvent.GetGoogleEvent().Sequence = sequence;
                    _existingLegacyIdCancelledEventItemsCache[existingEvent.GetKey()].Sequence = sequence + 1;
                }
                else
                {
                    existingEvent.GetGoogleEvent().Sequence = 1;
                }
                var updateRequest = _googleServiceFactory.Calendar(_importAddress).Events.Update(existingEvent.GetGoogleEvent(),
                                        calendarId,
                                        _existingLegacyIdCancelledEventItemsCache[existingEvent.GetKey()].Id);

                // The ETag is ignored, so the update does not depend on a matching version, and
                // attendees are not notified.
                updateRequest.ETagAction = ETagAction.Ignore;
                updateRequest.SendNotifications = false;
                updateRequest.SupportsAttachments = true;
                currentRequest = updateRequest;
            }
            else
            {
                var eventsImportRequest =
                    _googleServiceFactory.Calendar(_importAddress).Events.Import(existingEvent.GetGoogleEvent(),
                        calendarId);

                eventsImportRequest.ETagAction = ETagAction.Ignore;
                eventsImportRequest.SupportsAttachments = true;
                currentRequest = eventsImportRequest;
            }

            batch.Queue<Event>(currentRequest, (e, error, i, message) =>
            {
                // The callback index i is the request's position in the queue. It matches events
                // because each event queues exactly one request, in order.
                var result = new BatchResult
                {
                    Id = events[i].GetKey()
                };
                switch (message.StatusCode)
                {
                    case HttpStatusCode.OK:
                        Log.Debug($"Successfully imported: {result.Id}");
                        result.Code = 200;
                        result.Reason = "The resource has been created.";
                        break;
                    // These four status codes send the one event again as a single call with
                    // useICalUid true, so it goes through InsertEvent. Any other non-OK status is
                    // recorded as 500 with the error message.
                    case HttpStatusCode.BadRequest:
                    case HttpStatusCode.Forbidden:
                    case HttpStatusCode.InternalServerError:
                    case HttpStatusCode.ServiceUnavailable:
                        result = ProcessSingleEvent(calendarId, events[i], result, true, 0);
                        break;
                    default:
                        Log.Warn($"Successfully imported: {result.Id} due to {error.Message}");
                        result.Code = 500;
                        result.Reason = error.Message;
                        break;
                }
                batchResults.Add(result);
            });
        }
        // ProcessBatch returns the results gathered by the callbacks, and the executer handles the
        // exceptions ProcessBatch rethrows.
        return _retryExecuter.Execute(() => ProcessBatch(batch, batchResults),
            "insert event(s) for calendar");
    }

    /// <summary>
    /// Runs the batch synchronously. Wait() wraps failures in an AggregateException, so the Google
    /// error is looked for as the inner exception. A GoogleApiException is passed to
    /// GoogleApiErrorHandler and rethrown unchanged; anything else becomes a NonRetryableException.
    /// </summary>
    private BatchResult[] ProcessBatch(BatchRequest batch, List<BatchResult> batchResults)
    {
        try
        {
            batch.ExecuteAsync().Wait();
            return batchResults.ToArray();
        }
        catch (Exception aex)
        {

                if (aex.InnerException != null && aex.InnerException is GoogleApiException)
                {
                    GoogleApiErrorHandler.ShouldRetry(aex.InnerException, null, ReturnBehaviour.Default);
                    throw;
                }
            throw new NonRetryableException("Batch processing failed", aex);
        }
    }

    /// <summary>
    /// Sends each event alone through ProcessSingleEvent in list order, with result ids taken from
    /// the event keys. A failure of one event is recorded as 500 without stopping the rest.
    /// </summary>
    private BatchResult[] ProcessNonRecurringInBatch(List<GoogleAppointmentMapper> internalAppointmentEvents, string calendarId, bool useICalUid)
    {
        if (internalAppointmentEvents.Count == 0)
        {
            return new BatchResult[] { };
        }
        var batchResults = new List<BatchResult>();
        foreach (var event1 in internalAppointmentEvents)
        {
            var batchResult = new BatchResult();
            batchResult.Id = event1.GetKey();
            batchResult = ProcessSingleEvent(calendarId, event1, batchResult, useICalUid, 0);
            batchResults.Add(batchResult);
        }
        return batchResults.ToArray();
    }

    /// <summary>
    /// Sends one event and fills batchResult with 200 on success, or with 500 and the exception
    /// message on any failure, so it does not throw. With useICalUid true, the event goes straight
    /// to InsertEvent. Otherwise the recurrence lines are split into the RRULE and exception data,
    /// the master series is inserted with only its RRULE, and each real exception date is then
    /// applied to the matching instance.
    /// </summary>
    private BatchResult ProcessSingleEvent(string calendarId, GoogleAppointmentMapper eventz,
        BatchResult batchResult, bool useICalUid, int retryCounter)
    {
        try
        {
            Log.Debug("ProcessSingleEvent for {0} in calendar {1}, useICalUid: {2}", eventz.GetKey(), calendarId, useICalUid);
            if (!useICalUid)
            {

                var exceptionDates = new List<DateTime>();
                var realExceptionDates = new List<DateTime>();
                var filteredRecurrence = new List<string>();

                var recurrenceString =
                    eventz.GetGoogleEvent().Recurrence.FirstOrDefault(it => it.StartsWith("RRULE"));


                // remove malformed exceptions

                ICalHelper.GetExceptionDates(eventz.GetGoogleEvent().Recurrence, ref exceptionDates,
                    ref realExceptionDates, ref filteredRecurrence);

                // With no RRULE but filtered lines left, the event is inserted with just those
                // lines, and no instances are touched.
                if (string.IsNullOrEmpty(recurrenceString) && filteredRecurrence.Count > 0)
                {
                    eventz.GetGoogleEvent().Recurrence = new List<string>(filteredRecurrence);
                    InsertEvent(calendarId, eventz);
                }
                else
                {
                    Log.Debug($"Attempting to insert recurring event for master id: {eventz.GetKey()}");
                    eventz.GetGoogleEvent().Recurrence = new List<string> { recurrenceString };
                    var parentEvent = InsertEvent(calendarId, eventz);
                    // Real exception dates and exceptionDates are paired in order. Each found
                    // instance moves to the first remaining exception date, which is then used up,
                    // and once none remain, each further found instance is deleted. Example: with
                    // real dates on day 3 and day 10 and one exception date on day 4, the day-3
                    // instance moves to day 4 and the day-10 instance is deleted.
                    foreach (var realExceptionDate in realExceptionDates)
                    {
                        Log.Debug($"Processing exception date {eventz.GetKey()} for: {realExceptionDate}");
                        var instanceRequest = _googleServiceFactory.Calendar(_importAddress).Events.Instances(calendarId,
                            parentEvent.Id);
                        instanceRequest.OriginalStart = DateTimeUtility.GetRFC3339String(realExceptionDate);
                        // A NotFound reply returns null instead of throwing, so a missing instance
                        // is only logged below and uses up no exception date.
                        var instancesResponse =
                            instanceRequest.ExecuteWithRetry(_configuration, new List<HttpStatusCode>() { HttpStatusCode.NotFound },
                                ReturnBehaviour.Null, parentEvent.Id, -1 );
                        // instance will not exist if the event starts in the series and the exception is before the start
                        if (instancesResponse != null && instancesResponse.Items != null &&
                            instancesResponse.Items.Count > 0)
                        {
                            var event2modified = instancesResponse.Items[0];
                            if (exceptionDates.Count > 0)
                            {
                                Log.Debug("Update recurring exception for ID: {0} from {1} to {2}", eventz.GetKey(), realExceptionDate, exceptionDates[0]);
                                // The moved instance keeps its length: the new end is the new
                                // start plus the instance's end minus its start. For example, a
                                // 30-minute instance moved to 14:00 ends at 14:30.
                                var patchedException = new Event()
                                {
                                    Start = new EventDateTime()
                                    {
                                        DateTime = exceptionDates[0]
                                    },
                                    End = new EventDateTime()
                                    {
                                        DateTime = exceptionDates[0] + (event2modified.End.DateTime -
                                                        event2modified.Start.DateTime)
                                    }
                                };
                                _googleServiceFactory.Calendar(_importAddress).Events.Patch(patchedException,
                                    calendarId, event2modified.Id).ExecuteWithRetry(_configuration);
                                exceptionDates.RemoveAt(0);
                            }
                            // delete event as it already exists as new exception...
                            else
                            {
                                Log.Debug($"Cancelling recurring exception for ID: {eventz.GetKey()} on {realExceptionDate}");
                                _googleServiceFactory.Calendar(_importAddress).Events.Delete(calendarId,
                                    event2modified.Id).ExecuteWithRetry(_configuration);
                            }
                        }
                        else
                        {
                            Log.Warn($"Cannot find exception for ID: {eventz.GetKey()} on {realExceptionDate}");
                        }
                    }
                }
            }
            else
            {
                InsertEvent(calendarId, eventz);
            }

            Log.Debug($"ProcessSingleEvent for {eventz.GetKey()} successfully finished");
            batchResult.Code = 200;
            batchResult.Reason = "The resource has been created.";
        }
        catch (Exception e)
        {
            Log.Warn($"ProcessSingleEvent for {eventz.GetKey()} finished with exception {e.Message}");
            batchResult.Code = 500;
            batchResult.Reason = e.Message;
        }
        return batchResult;
    }

    /// <summary>
    /// Revives a cancelled Google event with the same key by patching it to "confirmed" with the
    /// new data; otherwise it imports a new event. Either way it returns the event Google sends
    /// back, whose Id the recurring path uses to find instances. This check matches on key alone,
    /// without the ICalUID comparison made in ProcessEventsInBatch.
    /// </summary>
    private Event InsertEvent(string calendarId, GoogleAppointmentMapper eventz)
    {
        if (_existingLegacyIdCancelledEventItemsCache.ContainsKey(eventz.GetKey()))
        {
            eventz.GetGoogleEvent().Status = "confirmed";
            return _googleServiceFactory.Calendar(_importAddress).Events.Patch(eventz.GetGoogleEvent(), calendarId,
                _existingLegacyIdCancelledEventItemsCache[eventz.GetKey()].Id).ExecuteWithRetry(_configuration);
        }

        return _googleServiceFactory.Calendar(_importAddress).Events.Import(eventz.GetGoogleEvent(), calendarId).ExecuteWithRetry(_configuration);
    }

    /// <summary>
    ///     Converts an <see cref="InternalCalendar" /> to a <see cref="Calendar" />
    /// </summary>
    /// <param name="calOrig">The internal Calendar to convert</param>
    /// <returns>The calOrig as a new <see cref="Calendar" /> object</returns>
    private static Calendar ToCalendar(InternalCalendar calOrig)
    {
        // Only the name and, when present, the time zone are copied to the new calendar.
        var calendar = new Calendar
        {
            Summary = calOrig.Name
        };
        if (!string.IsNullOrEmpty(calOrig.TzId))
        {
            calendar.TimeZone = calOrig.TzId;
        }

        return calendar;
    }

    /// <summary>
    ///     Sets the ACLs for a Calendar that has already been imported.
    /// </summary>
    /// <param name="intCal">The Interal Calendar data</param>
    /// <param name="cal">The Calendar that has been imported</param>
    private void SetCalenderAcls(InternalCalendar intCal, CalendarListEntry cal)
    {
        Log.Debug($"SetCalenderAcls: {intCal.SharedUsers.Count} for calendarId {cal.Id}");
        // Each non-empty shared user entry is parsed by SharedUser.FromString and passed to SetACL
        // without the domain-wide option.
        foreach (var entry in intCal.SharedUsers)
        {
            if (string.IsNullOrEmpty(entry))
            {
                continue;
            }

            var user = SharedUser.FromString(entry);

            SetACL(user, cal);
        }
    }

    /// <summary>
    /// Adds one ACL rule to cal. With defaultACL it is a domain-wide reader rule for GMailDomain;
    /// otherwise it is a per-user rule whose role comes from ConvertCalenderMask. The user's
    /// address is mapped by Prod2Gw domain replacement first and skipped when it equals the import
    /// address. A Conflict reply returns null instead of throwing, and any other failed insert is
    /// only logged.
    /// </summary>
    private void SetACL(SharedUser notesuser, CalendarListEntry cal, bool defaultACL = false)
    {
        if (notesuser == null)
        {
            return;
        }
        AclRule rule = null;

        if (defaultACL)
        {
            rule = new AclRule
            {
                Scope = new AclRule.ScopeData
                {
                    Type = "domain",
                    Value = _configuration.GMailDomain
                },
                Role = "reader"
            };
        }
        else
        {
            var strAddress = notesuser.EmailAddress;

            DomainReplacer.ReplaceDomainAddreses(ref strAddress,
                DomainReplacementType.Prod2Gw, _configuration);

            // source == target, no change needed
            if (string.Equals(strAddress, _importAddress))
            {
                Log.Debug($"Access list user is admin {strAddress}, skipping");
                return;
            }

            rule = new AclRule
            {
                Scope = new AclRule.ScopeData
                {
                    Type = "user",
                    Value = strAddress
                },
                Role = ConvertCalenderMask(notesuser)
            };
        }

        try
        {
            Log.Debug($"Insert rule: {JsonConvert.SerializeObject(rule)}");
            var request = _googleServiceFactory.Calendar(_importAddress).Acl.Insert(rule, cal.Id);
            request.SendNotifications = _configuration.SendCalendarSharingNotifications;
            request.ExecuteWithRetry(_configuration, new List<HttpStatusCode>() { HttpStatusCode.Conflict }, ReturnBehaviour.Null);
            Log.Debug("rule success");
        }
        catch (Exception e)
        {
            var sb = new StringBuilder();
            sb.Append(e.Message);
            if (e.InnerException != null)
            {
                sb.Append(':');
                sb.Append(e.InnerException.Message);
            }

            Log.Warn(e, "Google Calendar Access Control List entry for calendar '{0}':{1} was not updated ('({2})').", cal.Summary, cal.Id, sb);
        }
    }

    /// <summary>
    /// Checks run from the widest right downward, so the first match wins. A mask check passes only
    /// when every bit of that right's mask is set. Example: a mask holding all of RIGHTS_EDIT but
    /// not all of RIGHTS_ALL, with no Manager level, gives "writer". The Manager level maps to
    /// owner, while the Editor and Owner levels map to writer, and when nothing matches the result
    /// is "reader".
    /// </summary>
    private string ConvertCalenderMask(SharedUser user)
    {
        // All
        if ((user.SecurityMask & InternalCalendar.RIGHTS_ALL) == InternalCalendar.RIGHTS_ALL ||
            user.PermissionLevel == CalendarPermissionLevel.Manager)
        {
            return "owner";
        }

        // Edit
        if ((user.SecurityMask & InternalCalendar.RIGHTS_EDIT) == InternalCalendar.RIGHTS_EDIT ||
            user.PermissionLevel == CalendarPermissionLevel.Editor ||
            user.PermissionLevel == CalendarPermissionLevel.Owner)
        {
            return "writer";
        }

        // read
        if ((user.SecurityMask & InternalCalendar.RIGHTS_READ) == InternalCalendar.RIGHTS_READ)
        {
            return "reader";
        }

        // Free/Busy
        if ((user.SecurityMask & InternalCalendar.RIGHTS_FREE_BUSY) == InternalCalendar.RIGHTS_FREE_BUSY)
        {
            return "freeBusyReader";
        }

        // (default)
        return "reader";
    }

    private bool IsIrregularRecurringEvent(GoogleAppointmentMapper evnt)
    {
        // Returns IsCreatingRecurringEvent, which is true for an event with no RRULE line.
        // FlushData uses it to pick events for single calls in alternate import mode.
        return IsCreatingRecurringEvent(evnt.GetGoogleEvent().Recurrence);
    }

    private bool IsRegularRecurringEvent(GoogleAppointmentMapper evnt)
    {
        // Returns IsCreatingRecurringEvent, which is true for an event with no RRULE line.
        // FlushData uses it to pick events for the batch request in the default import mode.
        return IsCreatingRecurringEvent(evnt.GetGoogleEvent().Recurrence);
    }
}
