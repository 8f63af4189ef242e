/*
 * Copies stored calendars and their appointments from the local database into Google Calendar
 * through the Calendar API. CreateCalendars fills a name-keyed cache of the account's calendars,
 * inserts any stored calendar that is missing, records a source-id to Google-id map and can copy
 * sharing rules. ProcessCalendars then walks the same stored calendars and imports appointments
 * into each cached target, so the cache must be filled first (CreateCalendars or
 * RefreshCalendarList) or nothing is imported. ImportAppointments caches the events already in the
 * target, builds events, uploads attachments to Drive and flushes them in batches. Items whose
 * rules contain no RDate or ExDate entries can go through one batch request; the rest are written
 * one by one, and every outcome is passed to ItemResultsHelper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Google;
using Google.Apis;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Drive.v2.Data;
using Google.Apis.Requests;
using Newtonsoft.Json;
using NLog;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
namespace mireza.Migration.Google
{
    /// <summary>
    /// Imports the Notes Calendars into Google Calendars
    /// </summary>
    internal sealed class GoogleCalendarImporter : IGoogleCalendarImporter
    {
        #region data members

        /// <summary>
        /// Identity passed to every ServiceFactory.Calendar call. For user-type configurations it
        /// is the mapped user's import address; otherwise it is the configured admin account.
        /// </summary>
        private readonly string _adminName;
        /// <summary>
        /// Import name used as the key when opening and filtering every local database table, and
        /// when loading cached users.
        /// </summary>
        private readonly string _domainMappedName;

        /// <summary>
        /// Google Service Factory holding references to all Google Services
        /// </summary>
        private readonly GoogleServiceFactory ServiceFactory;

        private readonly UserConfiguration _config;
        private readonly GoogleAdminService _adminService;
        private readonly Configuration _appConfig;

        /// <summary>
        /// Used only by BatchMigrationHelper; every other API call retries through ExecuteWithRetry
        /// instead.
        /// </summary>
        private readonly IRetryExecuter retryExecuter;


        /// <summary>
        /// Non-cancelled events already in the target calendar, keyed by the stored id read from
        /// their extended properties. Filled by FillCachedApppointmentsMap and read by
        /// ExceedsQuota, so items already present are skipped.
        /// </summary>
        private readonly Dictionary<string, Event> _existingAppointments = new Dictionary<string, Event>();
        /// <summary>
        /// Cancelled events, keyed like _existingAppointments. A new item whose label matches one
        /// of these revives that event by update or patch instead of importing a second copy.
        /// </summary>
        private readonly Dictionary<string, Event> _statusEvents = new Dictionary<string, Event>();

        // Account Calendars Cache mapping Calendar name to Calendar ID
        private readonly Dictionary<string, CalendarListEntry> _calendars = new Dictionary<string, CalendarListEntry>();

        // mapping between imported Calendar and Target Google Calendar Id
        private readonly Dictionary<string, string> _calendarMap = new Dictionary<string, string>();


        /// <summary>
        /// importer for attachments stored as files to drive
        /// </summary>
        private DriveFileImporter MigrationDocumentHelper;

        /// <summary>
        /// Serialises attachment-folder import in ProcessAttachmentFolder.
        /// </summary>
        private readonly object _lock = new object();

        private static readonly Logger Logger = LogManager.GetLogger("GCalImp");
        #endregion


        #region constructor

        /// <summary>
        /// Initializes a new instance of the GoogleCalendarImporter class.
        /// </summary>
        /// <param name="appConfig"></param>
        ///  <param name="config"></param>
        ///  <param name="googleAdminService"></param>
        public GoogleCalendarImporter(Configuration appConfig, UserConfiguration config,
            GoogleAdminService googleAdminService)
        {
            this._appConfig = appConfig;

            
            _config = config;
            _adminService = googleAdminService;

            // User-type configurations act as the user's import-direction address, so calendars
            // and events are created in that user's own account.
            if (config.ObjectType.Equals(UserType.User))
            {
                _adminName = GoogleAddressUtil.GetEmail(config, appConfig, Core.Enums.Direction.Import);
            }
            else
            {
                _adminName = appConfig.GMailAdminName;
            }
            _domainMappedName = config.ImportName;

            this.ServiceFactory = new GoogleServiceFactory(appConfig);

            // Retry count comes from GMailRetryCount; the two fixed numbers are passed to the
            // configuration as given.
            retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(appConfig.GMailRetryCount, 120000, 10000));

        }
        #endregion


        #region External Methods
        /// <summary>
        /// Reloads the calendar cache by adding or overwriting entries; nothing is removed.
        /// useAdmin is handed to the service factory and also stops Forbidden from being retried.
        /// </summary>
        public void RefreshCalendarList(bool useAdmin)
        {
            LoadExistingCalendars(useAdmin);
        }


        /// <summary>
        /// create the calendars in Google Calendar API
        /// </summary>
        /// <param name="userStatistics"></param>
        public void CreateCalendars(IUserStatistics userStatistics)
        {
            // Any failure in the loop, including a duplicate source id, ends the whole run with a
            // GoogleImporterException.
            try
            {
                // Reports progress before the first API call, so the status shows even if listing
                // calendars fails.
                userStatistics.UpdateStatus(Resources.GoogleCalendarCreateUpdateMessage, MigrationState.InProgress);

                Logger.Debug("Creating Google Calendars Started");
                // get  existing calendars from Google
                LoadExistingCalendars(false);

                // get names of calendars to be migrated
                IDbAccess dam = DbAccessFactory.Create(_appConfig, typeof(InternalCalendar), _domainMappedName);

                // Each stored calendar row for this import name is loaded into a fresh
                // InternalCalendar by its id.
                foreach (TableEntry tableEntry in dam.GetEntries(TableEntry.DEFAULT_TABLE_NAME, _domainMappedName))
                {
                    InternalCalendar currentCalendar = new InternalCalendar(_appConfig, _domainMappedName);
                    currentCalendar.Load(tableEntry.Id);

                    // ignore Primary calendars as they cannot be created
                    if (!_calendars.ContainsKey(currentCalendar.Name))
                    {
                        // A calendar is created only when its name is absent from the cache. The
                        // primary calendar is cached under MAIN_CALENDAR, so a stored calendar
                        // with that name is never inserted.
                        Logger.Debug("Creating calendar {0}...", currentCalendar.Name);
                        // BadRequest is always retried on insert; Forbidden is retried as well
                        // when CreateUsers is enabled.
                        var retRule = new List<HttpStatusCode>
                        {
                            HttpStatusCode.BadRequest
                        };

                        if (_appConfig.CreateUsers)
                        {
                            retRule.Add(HttpStatusCode.Forbidden);
                        }

                        // Builds a bare Calendar carrying only the name and an optional time zone,
                        // then inserts it as _adminName.
                        var calendar = CreateCalendar(currentCalendar);
                        var getRequest = ServiceFactory.Calendar(_adminName, false).Calendars
                            .Insert(calendar);
                        // After the insert, the matching CalendarList entry is fetched and cached
                        // under the stored name, with NotFound in its retry list. Later steps
                        // therefore read the same CalendarListEntry shape, including TimeZone and
                        // Id, for new and preexisting calendars.
                        calendar = getRequest.ExecuteWithRetry(_appConfig, null, ReturnBehaviour.Default, null, -1, null,
                            ScopeMessageType.Unknown, retRule);

                        //cache calendar 
                        _calendars[currentCalendar.Name] =
                            ServiceFactory.Calendar(_adminName, false).CalendarList.Get(calendar.Id)
                                .ExecuteWithRetry(_appConfig, null, ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown,
                                    new List<HttpStatusCode> {System.Net.HttpStatusCode.NotFound});

                        Logger.Debug("Created calendar {0} [{1}] Done", currentCalendar?.Name, calendar?.Id);
                    }


                    // Dictionary.Add throws on a repeated SourceId, for example from a second
                    // CreateCalendars call on the same instance; the catch below turns that into a
                    // GoogleImporterException.
                    if (!string.IsNullOrEmpty(currentCalendar.SourceId))
                        _calendarMap.Add(currentCalendar.SourceId, _calendars[currentCalendar.Name].Id);

                    // ACLs are copied for every stored calendar, whether it was just created or
                    // already existed.
                    if (_appConfig.MigrateCalendarACLs)
                    {
                        AddCalendarAcls(currentCalendar, _calendars[currentCalendar.Name]);
                    }
                }
            }
            catch (Exception e)
            {
                // Builds "outer:inner" from the two exception messages, for example "Request
                // failed:Forbidden", or only the outer message when there is no inner exception.
                var be = new StringBuilder();
                be.Append(e.Message);
                if (e.InnerException != null)
                {
                    be.Append(':');
                    be.Append(e.InnerException.Message);
                }

                Logger.Error(e, "CreateCalendars:{0}", be);
                throw new GoogleImporterException(string.Format(Resources.GoogleCalendarCreationErrorMessage, be),
                    e);
            }
        }

        /// <summary>
        /// Migrate the Calendars in Google 
        /// </summary>
        /// <param name="userStatistics"></param>
        public void ProcessCalendars(IUserStatistics userStatistics)
        {

            // Reads the same stored calendar rows as CreateCalendars. A calendar missing from the
            // cache gets no import, but its row is still deleted below unless RetainLocalData is
            // set.
            IDbAccess dam = DbAccessFactory.Create(_appConfig, typeof(InternalCalendar), _domainMappedName);
            foreach (TableEntry tableEntry in dam.GetEntries(TableEntry.DEFAULT_TABLE_NAME, _domainMappedName))
            {
                InternalCalendar currentCalendar = new InternalCalendar(_appConfig, _domainMappedName);
                currentCalendar.Load(tableEntry.Id);


                if (_calendars.ContainsKey(currentCalendar.Name))
                {
                    // if Calendar is Primary switch to Main-CALENDAR to avoid ambiguos target calendar id
                    // in import
                    var isPrimaryCalendar = currentCalendar.Name.Equals(InternalCalendar.MAIN_CALENDAR);

                    // The time zone comes from the cached Google entry, not the stored calendar. A
                    // null value or the literal "unknown" falls back to
                    // GoogleImportDefaultTimezone.
                    var timeZone = _calendars[currentCalendar.Name].TimeZone;

                    Logger.Info("Calendar: {0} Id: {1}", currentCalendar.Name, ((InternalBase) currentCalendar).Id);
                    Logger.Trace("Backup Timezone: {0}", timeZone ?? "unknown");

                    if (timeZone == null || string.Equals("unknown", timeZone))
                    {
                        Logger.Trace("Migration Job Timezone: {0}", _appConfig.GoogleImportDefaultTimezone);
                        timeZone = _appConfig.GoogleImportDefaultTimezone;
                    }

                    // Passes both the name and the source id so that GetCalendarEntries can prefer
                    // source-id matching when a source id is set.
                    ImportAppointments(userStatistics, _calendars[currentCalendar.Name].Id,
                        currentCalendar.Name, currentCalendar.CalendarSourceId, timeZone, isPrimaryCalendar);
                }

                // The row is removed once its appointments have been processed, whatever their
                // outcome.
                if (!_appConfig.RetainLocalData)
                {
                    dam.Delete(tableEntry.Id);
                }
            }
        }

        /// <summary>
        /// process the appointements on the resource calendar
        /// </summary>
        /// <param name="userStatistics"></param>
        public void ProcessResourceCalendar(IUserStatistics userStatistics)
        {
            // Imports every stored appointment for this import name into one resource calendar
            // found by its resource email.
            Logger.Debug("Starting Google Calendar Resource Import");

            GoogleCalendarResourceService resourceClient =
                new GoogleCalendarResourceService(_appConfig, _appConfig.GMailAdminName, false);

            // A null id means the resource could not be resolved; the import is stopped with an
            // exception instead of writing to a wrong calendar.
            string id = resourceClient.ResolveResourceEmail(_domainMappedName);
            Logger.Debug("Calendar Resource Id to migrate is {0}", id);

            if (id == null)
            {
                Logger.Warn(
                    "Resource Calendar Id not found. Typically this is because the resource calendars must be initialized by explicitly signing into 'Google Calendar Resources'. This is performed by the Master Admin with his email address. To resolve this, ensure the Master Admin does explicitly sign into Google Calendar Resources. Migration will stop.");
                throw new GoogleImporterException(Resources.ErrorNoGoogleResourceCalendarIdFound);
            }

            Logger.Debug("Resource Calendar Id to migrate is {0}", id);

            //get calendar id for calendar
            var getRequest =
                ServiceFactory.Calendar(_adminName, false).Calendars.Get(id);

            // The calendar is fetched only to read its TimeZone, which becomes the default zone
            // for the events.
            var calendar = getRequest.ExecuteWithRetry(_appConfig);

            Logger.Debug("Existing Resource Calendar ID: {0} -> {1}", id,
                JsonConvert.SerializeObject(calendar));

            // A null calendar name makes ImportAppointments take all stored appointments rather
            // than those of one calendar, and the events are built as for a primary calendar.
            ImportAppointments(userStatistics, id, null, null, calendar.TimeZone, true);
        }
        #endregion


        #region private methods

        /// <summary>
        /// Pages through the account's calendar list until no page token is returned, storing each
        /// entry in _calendars.
        /// </summary>
        private void LoadExistingCalendars(bool useAdmin)
        {
            CalendarList existing;
            var getRequest =
                ServiceFactory.Calendar(_adminName, useAdmin).CalendarList.List();

            //get calendar id for calendar
            do
            {
                // Forbidden is retried only for non-admin listing when CreateUsers is enabled;
                // otherwise the retry list is empty.
                var retryBehaviours = new List<HttpStatusCode>(1);
                if (!useAdmin && _appConfig.CreateUsers)
                {
                    retryBehaviours.Add(HttpStatusCode.Forbidden);
                }

                existing = getRequest.ExecuteWithRetry(_appConfig,
                    retryBehaviours: retryBehaviours);
                // A null page ends paging by clearing the token, so the loop cannot repeat the
                // same request forever.
                if (existing != null)
                {
                    getRequest.PageToken = existing.NextPageToken;
                    if (existing.Items != null && existing.Items.Any())
                    {
                        foreach (CalendarListEntry cal in existing.Items)
                        {
                            var calendarName = cal.Summary;
                            // A calendar whose summary already equals MAIN_CALENDAR is skipped, so
                            // it cannot take the slot reserved for the primary calendar.
                            if (calendarName != null && calendarName.Equals(InternalCalendar.MAIN_CALENDAR))
                            {
                                Logger.Debug("Ignoring Existing Calendar");
                                continue;
                            }

                            // The primary calendar is stored under MAIN_CALENDAR whatever its
                            // summary; other calendars are stored by summary, and a later calendar
                            // with the same summary overwrites an earlier one.
                            calendarName = cal.Primary.HasValue && cal.Primary.Value
                                ? InternalCalendar.MAIN_CALENDAR
                                : cal.Summary;

                            _calendars[calendarName] = cal;
                        }
                    }
                }
                else
                {
                    getRequest.PageToken = null;
                }
            } while (!string.IsNullOrEmpty(getRequest.PageToken));
        }

        /// <summary>
        /// Lists all events of the target calendar, page by page, and sorts those carrying a stored
        /// id into _existingAppointments or _statusEvents.
        /// </summary>
        private void FillCachedApppointmentsMap(string calendarId)
        {
            var getRequest =
                ServiceFactory.Calendar(_adminName, false).Events.List(calendarId);
            // ShowDeleted makes cancelled events appear in the listing; without it _statusEvents
            // would stay empty and revived items would be imported as duplicates.
            getRequest.AlwaysIncludeEmail = true;
            getRequest.ShowDeleted = true;
            Events existing;
            // NotFound is retried, plus Forbidden when CreateUsers is enabled.
            var retryRule = new List<HttpStatusCode>
            {
                HttpStatusCode.NotFound
            };
            if (_appConfig.CreateUsers)
            {
                retryRule.Add(HttpStatusCode.Forbidden);
            }

            do
            {
                //get calendar id for calendar
                existing = getRequest.ExecuteWithRetry(_appConfig, null, ReturnBehaviour.Default, null,
                    -1, null, ScopeMessageType.Unknown, retryRule);
                if (existing != null)
                {
                    getRequest.PageToken = existing.NextPageToken;
                    if (existing.Items != null && existing.Items.Any())
                    {
                        foreach (Event appEvent in existing.Items)
                        {
                            if (appEvent.ExtendedProperties != null)
                            {
                                // The default KeyValuePair serves as the not-found marker checked
                                // after both lookups.
                                var lotusId = new KeyValuePair<String, String>();

                                // The private property "LOTUS_ID" is checked first, and the shared
                                // property named by GoogleEventMapper.DefaultValue only when the
                                // private one is absent. The pair is then picked again with a
                                // case-insensitive match.
                                if (appEvent.ExtendedProperties.Private__ != null &&
                                    appEvent.ExtendedProperties.Private__.ContainsKey("LOTUS_ID"))
                                {
                                    lotusId = appEvent.ExtendedProperties.Private__.FirstOrDefault(x =>
                                        string.Equals(x.Key, "LOTUS_ID", StringComparison.InvariantCultureIgnoreCase));
                                }
                                else if (appEvent.ExtendedProperties.Shared != null &&
                                         appEvent.ExtendedProperties.Shared.ContainsKey(GoogleEventMapper.DefaultValue))
                                {
                                    lotusId = appEvent.ExtendedProperties.Shared.FirstOrDefault(x =>
                                        string.Equals(x.Key, GoogleEventMapper.DefaultValue,
                                            StringComparison.InvariantCultureIgnoreCase));
                                }

                                // Cancelled events go to _statusEvents and all others to
                                // _existingAppointments. A later event with the same stored id
                                // replaces an earlier one in either map.
                                if (!lotusId.Equals(default(KeyValuePair<String, String>)))
                                {
                                    if ("cancelled".Equals(appEvent.Status))
                                    {
                                        _statusEvents[lotusId.Value] = appEvent;
                                    }
                                    else
                                        _existingAppointments[lotusId.Value] = appEvent;
                                }
                            }
                        }
                    }
                }
                else
                {
                    getRequest.PageToken = null;
                }
            } while (!string.IsNullOrEmpty(getRequest.PageToken));
        }


        /// <summary>
        /// Checks if appointment already exists
        /// </summary>
        /// <param name="appointment"></param>
        /// <returns></returns>
        private bool IsAppointmentReplacement(InternalAppointment appointment)
        {
            // True only when the appointment has a non-empty LegacyId that already keys a
            // non-cancelled event in the target.
            return string.IsNullOrEmpty(appointment.LegacyId) == false &&
                   this._existingAppointments.ContainsKey(appointment.LegacyId);
        }

        /// <summary>
        /// Imports all appointments in calendar
        /// </summary>
        /// <param name="userStatistics"></param>
        /// <param name="calendarId"></param>
        ///  <param name="calendarName"></param>
        ///  <param name="originalTimeZone"></param>
        ///  <param name="calSourceId"></param>
        ///  <param name="isPrimaryCalendar"></param>        
        private void ImportAppointments(IUserStatistics userStatistics, string calendarId,
            string calendarName, string calSourceId,
            string originalTimeZone, bool isPrimaryCalendar)
        {
            // Runs per target calendar: caches the target's events, selects the stored
            // appointments, then builds and flushes batches in order.
            Logger.Debug("Importing Appointments Started");
            // Must run before the loop so that ExceedsQuota sees the target's current events.
            FillCachedApppointmentsMap(calendarId);
            IDbAccess dam = DbAccessFactory.Create(_appConfig, typeof(InternalAppointment), _domainMappedName);
            TableEntry[] appointmentEntries;
            // An empty name, as in the resource import, selects every stored appointment for this
            // import name; otherwise GetCalendarEntries filters by source id or name.
            if (string.IsNullOrEmpty(calendarName))
            {
                appointmentEntries = dam.GetEntries(TableEntry.DEFAULT_TABLE_NAME, _domainMappedName);
            }
            else
            {
                appointmentEntries = GetCalendarEntries(calendarName, calSourceId, dam);
            }
            // sizeOfBatch totals the attachment bytes uploaded for the items in the current batch
            // and resets with it.
            List<GoogleEventMapper> batch = new List<GoogleEventMapper>();
            long sizeOfBatch = 0;

            for (var i = 0; i < appointmentEntries.Length; i++)
            {
                // Checked before each item, so a stop request aborts between items and leaves the
                // unsent batch unwritten.
                if (Controller.Stop)
                {
                    throw new GoogleImporterException(Resources.GoogleImportStopMessage);
                }

                InternalAppointment appointment = new InternalAppointment(_appConfig, _domainMappedName);

                // An item that fails to load or falls outside the configured date range is skipped
                // with no result recorded.
                if (appointment.Load(appointmentEntries[i].Id) &&
                    AppointmentFilter.CheckAppointmentDateIsInRange(_appConfig, appointment))
                {
                    // An item already present in the target is not sent again; it gets a 201
                    // result with the quota-exceeds status and message, and a zero-size import
                    // message.
                    if (ExceedsQuota(appointment))
                    {
                        ItemResultsHelper.ProcessResults(_appConfig, dam, userStatistics,
                            new[]
                            {
                                new BatchResult(appointment.Id, 201, Resources.AppointmentQuotaExceedsStatus,
                                    String.Format(Resources.AppointmentQuotaExceedsMessage, appointment.StartDate,
                                        appointment.Title), null, null)
                            }, MessageType.Appointment, new ImportMessageBase[] {new ImportMessageBase(appointment.Id, 0)},
                            _domainMappedName, false, false, true);
                    }
                    else
                    {
                        // Builds the Google event for this item, resolving references to other
                        // calendars through _calendarMap.
                        GoogleEventMapper gAppointment = GoogleEventMapper.BuildEvent(_appConfig, _config,
                            appointment,
                            calendarId, originalTimeZone, isPrimaryCalendar, _calendarMap);


                        // Attachments are uploaded before the event joins the batch, so the event
                        // already carries their Drive links when it is written.
                        if (HasAttachments(appointment))
                        {
                            ProcessAppointmentItemAttachment(userStatistics, appointment, ref sizeOfBatch,
                                gAppointment);
                        }

                        batch.Add(gAppointment);

                        // Flushes when the count reaches GMailMaxBatchCount exactly. With a
                        // maximum of 50, items 1–50 are sent together and item 51 starts a new
                        // batch; with a maximum of 0 or less the equality never holds, and
                        // everything goes out in the final flush.
                        if (batch.Count == _appConfig.GMailMaxBatchCount)
                        {
                            RunAppointments(batch, dam, userStatistics, calendarId, sizeOfBatch);

                            batch = new List<GoogleEventMapper>();
                            sizeOfBatch = 0;
                        }
                    }
                }
            }

            // Sends the last partial batch, which holds fewer than GMailMaxBatchCount items.
            if (batch.Count > 0)
            {
                RunAppointments(batch, dam, userStatistics, calendarId, sizeOfBatch);
            }
        }

        /// <summary>
        /// Attachments are processed only when the option is on and the appointment has at least
        /// one attachment.
        /// </summary>
        private bool HasAttachments(InternalAppointment appointment)
        {
            return _appConfig.MigrateGoogleApointmentAttachments && appointment.Attachments.Count > 0;
        }

        /// <summary>
        /// Determines a current item needs to be replaced
        /// </summary>
        /// <param name="appointment"></param>
        /// <returns></returns>
        private bool ExceedsQuota(InternalAppointment appointment)
        {
            // True when either the appointment's Id or its LegacyId already keys a non-cancelled
            // event in the target calendar.
            return _existingAppointments.ContainsKey(appointment.Id) || IsAppointmentReplacement(appointment);
        }

        /// <summary>
        /// Uploads each attachment to Drive as a proxy document and adds a link to the event. An
        /// error in one attachment skips only that attachment; an error outside the loop is logged
        /// and the event is still written with the attachments added so far.
        /// </summary>
        private void ProcessAppointmentItemAttachment(IUserStatistics userStatistics,
            InternalAppointment appointment, ref long sizeOfBatch, GoogleEventMapper gAppointment)
        {
            try
            {
                Logger.Debug("Processing attachments for appointment {0} -> {1}", ((InternalBase) appointment).Id,
                    String.Join(", ", appointment.Attachments.Select(z => z.FileName)));

                // Created on first use and reused for every later appointment handled by this
                // importer.
                if (MigrationDocumentHelper == null)
                    MigrationDocumentHelper = new DriveFileImporter(_appConfig, _config, _adminService, null, false, null, null);

                string ownerEmail;
                InternalDocument appointmentAttachmentProxyDocument;

                UploadedDocument createdAttachmentProxyFile;


                // Drive access is granted to each recipient in ToList, with the attendee status
                // stripped from the address.
                List<AclItem>
                    aclList = appointment.ToList.Select(a => new AclItem {User = StringUtil.StripAttendeeStatusFromRecipient(a)})
                        .ToList();

                Logger.Debug("ACL Convert for attachments : '{0}'"
                    , string.Join(", ", aclList.Select(x => x)));

                List<UploadedDocument> uploadedDocuments = new List<UploadedDocument>();

                // Files are owned by _adminName when the migrated user owns the appointment, and
                // by the sender otherwise.
                ownerEmail = appointment.IsOwner ? _adminName : appointment.FromAddress;

                Logger.Debug("Checking Email Address {0} against Admin Address {1}", ownerEmail, _adminName);

                // A foreign sender's address is domain-mapped, then checked against the cached
                // users. The status is captured first and written back after loading, so the
                // user's status ends as it was.
                if (!appointment.IsOwner)
                {
                    DomainReplacer.ReplaceDomainAddreses(ref ownerEmail, DomainReplacementType.User, _appConfig);

                    var status = userStatistics.Status;

                    Logger.Debug("Cached user {0} does not exist, impersonating Admin user", ownerEmail);
                    Dictionary<string, string> cachedUsers;
                    _adminService.LoadCachedUsers(_domainMappedName, out cachedUsers, out _,
                        new UsersObtainedHandler(MigrationDocumentHelper.OnUsersObtained), false);
                    userStatistics.UpdateStatus(status, MigrationState.InProgress);

                    // An unknown or unmapped sender falls back to _adminName, so the upload still
                    // has an owner that exists in the domain.
                    if (cachedUsers == null || !cachedUsers.ContainsKey(ownerEmail))
                    {
                        Logger.Debug("Cached User {0} does not exist, impersonating Admin {1}", ownerEmail, _adminName);
                        ownerEmail = _adminName;
                    }
                }


                // Each attachment has its own try block, so one failure is logged as a warning and
                // the loop moves to the next file.
                foreach (ItemAttachment itemAttachment in appointment.Attachments)
                {
                    try
                    {
                        string parentFolderResourceId = null;

                        // The attachment folder is imported for the owner before each attachment
                        // whenever a folder name is configured, and its id becomes the document's
                        // parent.
                        if (!string.IsNullOrEmpty(_appConfig.MigrateGoogleAppointmentAttachmentsFolder))
                        {
                            parentFolderResourceId =
                                ProcessAttachmentFolder(userStatistics, MigrationDocumentHelper, ownerEmail);
                        }

                        // The id depends only on title, sender, start in round-trip "o" format,
                        // file name and byte length. The same file on the same appointment
                        // therefore always maps to the same document id, for example the SHA1 of
                        // "Review:sender:start:report.pdf:2048".
                        var sourceId = GetAttachmentId(appointment.Title,
                            appointment.FromAddress, appointment.StartDate.ToString("o"),
                            itemAttachment.FileName, itemAttachment.Content.Length);

                        appointmentAttachmentProxyDocument =
                            CreateAttachmentProxyDocument(itemAttachment, aclList, sourceId);

                        if (!string.IsNullOrEmpty(parentFolderResourceId))
                        {
                            appointmentAttachmentProxyDocument.AppointmentAttachmentFolderId =
                                parentFolderResourceId;
                        }

                        Logger.Debug("Processing attachment {0}", appointmentAttachmentProxyDocument.FileName);

                        // ImportDocument is expected to append the uploaded file to
                        // uploadedDocuments, which is read back below.
                        MigrationDocumentHelper.ImportDocument(appointmentAttachmentProxyDocument, null,
                            userStatistics, uploadedDocuments,
                            null, ownerEmail, true, true, false,
                            true, null, null, false);

                        // ignore size for cloud export
                        if (_appConfig.MigrationPlatform != MigrationPlatformExport.Cloud)
                        {
                            // Attachment bytes count toward the batch size except on the Cloud
                            // platform.
                            sizeOfBatch += itemAttachment.Content.Length;
                        }

                        // The attachment list is created on first use so that events without
                        // attachments keep a null list.
                        if (gAppointment.GetEvent().Attachments == null)
                        {
                            gAppointment.GetEvent().Attachments = new List<EventAttachment>();
                        }

                        // Takes the last upload as the one just made; if nothing was appended,
                        // Last throws on the empty list and the inner catch skips this attachment.
                        createdAttachmentProxyFile = uploadedDocuments.Last();
                        gAppointment.GetEvent().Attachments.Add(new EventAttachment
                        {
                            Title = createdAttachmentProxyFile.FileName,
                            FileUrl = createdAttachmentProxyFile.DocumentUri,
                            FileId =createdAttachmentProxyFile.Id
                        });
                    }
                    catch (Exception e)
                    {
                        Logger.Warn("Attachment file {0} could not be imported {1}", itemAttachment.FileName, e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Appointment Attachment Item could not be imported {0} {1}", ((InternalBase) appointment).Id, e.Message);
            }
        }

        /// <summary>
        /// Builds the configured attachment folder document for the owner, imports it and returns
        /// the id the importer gives back, which is used as the parent of the proxy files.
        /// </summary>
        private string ProcessAttachmentFolder(IUserStatistics userStatistics,
            DriveFileImporter keySourceDocImporter, string ownerEmail)
        {
            // The lock ensures only one folder import runs at a time through this importer.
            lock (_lock)
            {
                InternalDocument appointmentAttachmentFolderDocument =
                    GoogleAppointmentHelper.BuildAppointmentAttachmentFolder(_appConfig, ownerEmail);

                Logger.Debug("Set Attachment Folder '{0}' for owner {1} [first time only]",
                    _appConfig.MigrateGoogleAppointmentAttachmentsFolder, ownerEmail);

                return keySourceDocImporter.ImportDocument(appointmentAttachmentFolderDocument, null,
                    userStatistics, null,
                    null, ownerEmail, false, true, false, true, null, null, false);
            }
        }

        /// <summary>
        /// Wraps an attachment's bytes as an InternalDocument that DriveFileImporter can upload,
        /// keyed by the hashed attachment id.
        /// </summary>
        private InternalDocument CreateAttachmentProxyDocument(ItemAttachment itemAttachment, List<AclItem> aclList,
            string sourceId)
        {
            InternalDocument document = new InternalDocument(_appConfig, _domainMappedName, null);
            // The hashed id serves as both the document Id and its OriginalLocation, tying the
            // upload to this appointment attachment.
            document.Id = sourceId;

            document.Title = itemAttachment.FileName;
            document.FileName = itemAttachment.FileName;
            document.FileSize = itemAttachment.Content.Length;
            document.FileBytes = itemAttachment.Content;
            document.AclList = aclList;
            document.OriginalLocation = sourceId;
            document.StreamType = DocumentLocationType.ProxyAttachmentForAppointmentItems;

            // Without a configured folder the document keeps no folder names, as noted below.
            if (string.IsNullOrEmpty(_appConfig.MigrateGoogleAppointmentAttachmentsFolder))
            {
                // don't set Folders, and import into Shared folder
                return document;
            }


            document.FolderNames = new List<string>
            {
                _appConfig.MigrateGoogleAppointmentAttachmentsFolder
            };

            return document;
        }

        /// <summary>
        /// Joins the five values with colons and hashes them with StringUtil.SHA1 to give a stable
        /// document id.
        /// </summary>
        private string GetAttachmentId(string title, string nameOfSender, string dateSent, string fileName, long size)
        {
            var xref = String.Format("{0}:{1}:{2}:{3}:{4}"
                , title
                , nameOfSender
                , dateSent
                , fileName
                , size);
            return StringUtil.SHA1(xref);
        }

        /// <summary>
        /// helper to control import of appointments using batches
        /// </summary>
        /// <param name="batch"></param>
        /// <param name="dam"></param>
        /// <param name="userStatistics"></param>
        /// <param name="calendarId"></param>
        /// <param name="sizeOfBatch"></param>
        private void RunAppointments(List<GoogleEventMapper> batch, IDbAccess dam, IUserStatistics userStatistics,
            string calendarId, long sizeOfBatch)
        {
            // Splits the batch into two groups by their recurrence rules and records all results
            // in one call.
            Logger.Debug("Running Appointment Batch of {0} Items for Target Calendar {1}", batch.Count, calendarId);

            List<BatchResult> batchResults = new List<BatchResult>();

            // Items without RDate or ExDate rules go either one by one with wait=true, when
            // UseAlternateCalendarImport is set, or through one batch request.
            if (_appConfig.UseAlternateCalendarImport)
            {
                batchResults.AddRange(AppointmentMigration(
                    batch.Where(i => CheckForNonRecurringItem(i))
                        .ToList(), calendarId, true));
            }
            else
            {
                batchResults.AddRange(BatchMigrationHelper(
                    batch.Where(i => CheckForNonRecurringItem(i))
                        .ToList(), calendarId));
            }


            // Items with RDate or ExDate rules always go one by one with wait=false, where their
            // exception dates are applied per instance.
            batchResults.AddRange(AppointmentMigration(
                batch.Where(i => CheckForRecurringItem(i))
                    .ToList(), calendarId, false));


            // The single import message carries the first result's Id and the batch's total
            // attachment bytes.
            ItemResultsHelper.ProcessResults(_appConfig, dam, userStatistics, batchResults.ToArray(),
                MessageType.Appointment,
                new[] {new ImportMessageBase(batchResults.First().Id, sizeOfBatch)},
                _domainMappedName,
                true, false, true);
        }

        /// <summary>
        /// Returns false only when some rule starts with RecurrenceFrequencies.RDate or
        /// RecurrenceFrequencies.ExDate. No rules, or only other rules, return true; for example, a
        /// list holding just a frequency rule gives true.
        /// </summary>
        private bool CheckRecurrenceStatus(IList<string> recurrenceList)
        {
            if (recurrenceList == null || recurrenceList.Count == 0)
            {
                return true;
            }

            if (recurrenceList.Count(x =>
                x.StartsWith(RecurrenceFrequencies.RDate) || x.StartsWith(RecurrenceFrequencies.ExDate)) > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Queues one update or import per item in a single batch request, collects one result per
        /// callback, and runs the request through retryExecuter.
        /// </summary>
        private BatchResult[] BatchMigrationHelper(List<GoogleEventMapper> appointments, string calendarId)
        {
            if (appointments.Count == 0)
            {
                return new BatchResult[0];
            }

            var statuses = new List<BatchResult>();
            var batchRequest =
                new BatchRequest(ServiceFactory.Calendar(_adminName, false), "Calendar for Lotus Notes");


            foreach (GoogleEventMapper appointment in appointments)
            {
                IClientServiceRequest request;
                // A cancelled event is revived only when its label and ICalUID both match. The
                // update then targets the old event's Id and sets the status back to confirmed.
                if (_statusEvents.ContainsKey(appointment.GetLabel()) &&
                    _statusEvents[appointment.GetLabel()].ICalUID == appointment.GetEvent().ICalUID)
                {
                    appointment.GetEvent().Status = "confirmed";
                    appointment.GetEvent().Id = _statusEvents[appointment.GetLabel()].Id;
                    int? seq = _statusEvents[appointment.GetLabel()].Sequence;
                    if (seq != null)
                    {
                        // The post-increment gives the new event the cached sequence and then
                        // raises the cached value; for example, a cached 3 yields 3 on the event
                        // and leaves 4 in the cache.
                        appointment.GetEvent().Sequence = _statusEvents[appointment.GetLabel()].Sequence++;
                    }
                    else
                    {
                        appointment.GetEvent().Sequence = 1;
                    }

                    var req = ServiceFactory.Calendar(_adminName, false).Events.Update(
                        appointment.GetEvent(), calendarId,
                        _statusEvents[appointment.GetLabel()].Id);
                    req.ETagAction = ETagAction.IfMatch;
                    req.SendNotifications = false;
                    req.SupportsAttachments = true;

                    request = req;
                }
                else
                {
                    // Items that match no cancelled event are imported as new events;
                    // ConferenceDataVersion 1 is set only when conference data is present.
                    var req = ServiceFactory.Calendar(_adminName, false).Events.Import(
                        appointment.GetEvent(), calendarId);
                    req.ETagAction = ETagAction.IfMatch;
                    req.SupportsAttachments = true;
                    if (appointment.GetEvent().ConferenceData != null)
                    {
                        req.ConferenceDataVersion = 1;
                    }

                    request = req;
                }

                // index is the position in the batch, which matches the appointments list because
                // items are queued in the same order.
                batchRequest.Queue<Event>(request, (content, error, index, message) =>
                {
                    BatchResult result = new BatchResult();
                    result.Id = appointments[index].GetLabel();
                    switch (message.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            Logger.Debug("Batch Migration: Wrote Successfully: {0}", result.Id);
                            result.Code = 200;
                            result.Reason = Resources.GoogleCalendarAppointmentMigrationSuccess;
                            break;

                        case HttpStatusCode.BadRequest:
                        case HttpStatusCode.Forbidden:
                        case HttpStatusCode.InternalServerError:
                        case HttpStatusCode.ServiceUnavailable:
                            // Bad request, forbidden and server errors are not final; the item is
                            // retried alone through ProcessEvent with wait=true, which does a
                            // plain upsert.
                            result = ProcessEvent(calendarId, appointments[index], result, true, 0);
                            break;

                        default:
                            // Any other status is recorded as 500 with the error's message.
                            Logger.Warn("Batch Migration: Wrote with Error: {0} :: {1}", result.Id,
                                error.Message);
                            result.Code = 500;
                            result.Reason = error.Message;
                            break;
                    }
                    statuses.Add(result);
                });
            }

            // The batch and its shared statuses list are executed through retryExecuter, and the
            // collected results are returned.
            var results = retryExecuter.Execute(() => BatchMigration(batchRequest, statuses), nameof(BatchMigration));
            return results;
        }

        /// <summary>
        /// Blocks on the asynchronous batch and returns the results collected by the callbacks.
        /// </summary>
        private BatchResult[] BatchMigration(BatchRequest request, List<BatchResult> statuses)
        {
            try
            {
                request.ExecuteAsync().Wait();
                return statuses.ToArray();
            }
            catch (Exception e)
            {
                // For Google API errors, GoogleErrorHandler.ShouldRetry is consulted and the
                // exception is rethrown to retryExecuter; any other error is wrapped in
                // NonRetryableException.
                if (e.InnerException != null && e.InnerException is GoogleApiException)
                {
                    GoogleErrorHandler.ShouldRetry(_appConfig, e.InnerException, null, ReturnBehaviour.Default, null);
                    throw;
                }

                throw new NonRetryableException(
                    Resources.GoogleCalendarMigrationBatchException, e);
            }
        }

        /// <summary>
        /// migrate appointments
        /// </summary>
        /// <returns></returns>
        /// <param name="appointments"></param>
        /// <param name="calendarId"></param>
        /// <param name="wait"></param>
        private BatchResult[] AppointmentMigration(
            List<GoogleEventMapper> appointments, string calendarId, bool wait)
        {
            // Writes each item with its own calls and gathers one result per item, in input order.
            if (appointments.Count == 0)
            {
                return new BatchResult[0];
            }

            List<BatchResult> results = new List<BatchResult>();

            foreach (GoogleEventMapper gAppointment in appointments)
            {
                BatchResult result = new BatchResult
                {
                    Id = gAppointment.GetLabel()
                };

                result = ProcessEvent(calendarId, gAppointment, result, wait);

                results.Add(result);
            }

            return results.ToArray();
        }

        /// <summary>
        /// Writes one event and fills result with 200 on success or 500 with the error message.
        /// With wait=false, the event is created with a single frequency rule and its exception
        /// dates are then applied to individual instances.
        /// </summary>
        private BatchResult ProcessEvent(string calendarId, GoogleEventMapper gAppointment, BatchResult result,
            bool wait, int attempted = 0)
        {
            try
            {
                Logger.Debug("Processing Event {0} with {1} [{2}]", gAppointment.GetLabel(), calendarId, wait);

                if (!wait)
                {
                    // freqStr is the first rule starting with RecurrenceFrequencies.Frequency, or
                    // null when there is none.
                    var freqStr = gAppointment.GetEvent().Recurrence?.FirstOrDefault(x =>
                        x.StartsWith(RecurrenceFrequencies.Frequency));

                    var recurrences = new List<DateTime>();
                    var exceptions = new List<DateTime>();
                    var notRelevantRecurrenceRules = new List<string>();

                    // recurrence rules that Google APIs don't support.
                    ICalHelper.GetExceptionDates(gAppointment.GetEvent().Recurrence, ref recurrences, ref exceptions,
                        ref notRelevantRecurrenceRules);

                    // With no frequency rule but other rules left, the event is written with just
                    // those rules and no instance editing.
                    if (string.IsNullOrEmpty(freqStr) && notRelevantRecurrenceRules.Count > 0)
                    {
                        gAppointment.GetEvent().Recurrence = notRelevantRecurrenceRules;
                        UpsertEvent(calendarId, gAppointment);
                    }
                    else
                    {
                        Logger.Debug("Save Event Data --> {0}", gAppointment.GetLabel());

                        //save recurrences and add back just the simple rule to quickly move past recurrence failures
                        gAppointment.GetEvent().Recurrence = new List<string>()
                        {
                            freqStr
                        };

                        var ev = UpsertEvent(calendarId, gAppointment);
                        // Each exception date either moves that instance to the next unused
                        // recurrence date or deletes it. For example, with exceptions [e1, e2] and
                        // recurrences [r1], the instance at e1 is moved to r1 and the instance at
                        // e2 is deleted.
                        foreach (DateTime exception in exceptions)
                        {
                            Logger.Debug("Adding Exception Date {0} --> {1}", gAppointment.GetLabel(), exception);
                            var instancesRequest = ServiceFactory.Calendar(_adminName, false).Events
                                .Instances(calendarId, ev.Id);
                            instancesRequest.OriginalStart = DateTimeUtility.GetRFC3339String(exception);
                            // NotFound is retried with ReturnBehaviour.Null, so a date without an
                            // instance gives null and is only logged as a warning.
                            Events instance = instancesRequest.ExecuteWithRetry(
                                    _appConfig,
                                    new List<HttpStatusCode> {HttpStatusCode.NotFound},
                                    ReturnBehaviour.Null,
                                    ev.Id);
                            if (instance != null && instance.Items != null && instance.Items.Count > 0)
                            {
                                var instanceEvent = instance.Items[0];
                                if (recurrences.Count > 0)
                                {
                                    Logger.Debug("Appending Recurrence Rule [Instance: {0}] {1} -> {2}",
                                        gAppointment.GetLabel(),
                                        exception, recurrences[0]);
                                    // The moved instance keeps its length: its end is the
                                    // recurrence date plus the instance's UTC end minus its UTC
                                    // start, so a 60-minute instance moved to r1 ends 60 minutes
                                    // after r1.
                                    var instancePatch = new Event
                                    {
                                        End = new EventDateTime
                                        {
                                            DateTimeDateTimeOffset = recurrences[0] + (instanceEvent.End
                                                .DateTimeDateTimeOffset?.UtcDateTime - instanceEvent.Start
                                                .DateTimeDateTimeOffset?.UtcDateTime)
                                        },
                                        Start = new EventDateTime {DateTimeDateTimeOffset = recurrences[0]}
                                    };
                                    ServiceFactory.Calendar(_adminName, false).Events
                                        .Patch(instancePatch, calendarId, instanceEvent.Id).ExecuteWithRetry(_appConfig, null,
                                            ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown,
                                            null);
                                    // Each recurrence date is used once, in list order.
                                    recurrences.RemoveAt(0);
                                }
                                else
                                {
                                    Logger.Debug("Removing Exception Date for {0} --> {1}", gAppointment.GetLabel(),
                                        exception);
                                    ServiceFactory.Calendar(_adminName, false).Events
                                        .Delete(calendarId, instanceEvent.Id).ExecuteWithRetry(_appConfig, null,
                                            ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown,
                                            null);
                                }
                            }
                            else
                            {
                                Logger.Warn("Exception Instance Date Item not found for {0} --> {1}",
                                    gAppointment.GetLabel(),
                                    exception);
                            }
                        }

                    }
                }
                else
                {
                    UpsertEvent(calendarId, gAppointment);
                }

                Logger.Debug("Processing Event {0} -> DONE", gAppointment.GetLabel());

                // Success is set only when every call above returned; any exception lands in the
                // catch with code 500.
                result.Code = 200;
                result.Reason = Resources.GoogleCalendarAppointmentMigrationSuccess;
            }
            catch (Exception e)
            {
                Logger.Warn("Appointment import for LotusID:{0} failed. {1}", gAppointment.GetLabel(), e.Message);

                result.Code = 500;
                result.Reason = e.Message;
            }

            return result;
        }

        /// <summary>
        /// Revives a cancelled event with the same label by patching it to confirmed; otherwise
        /// imports the event as new. No ICalUID check is made here, unlike the batch path.
        /// </summary>
        private Event UpsertEvent(string calendarId, GoogleEventMapper gAppointment)
        {
            if (_statusEvents.ContainsKey(gAppointment.GetLabel()))
            {
                gAppointment.GetEvent().Status = "confirmed";
                return ServiceFactory.Calendar(_adminName, false).Events.Patch(gAppointment.GetEvent(), calendarId,
                    _statusEvents[gAppointment.GetLabel()].Id).ExecuteWithRetry(_appConfig);
            }
            else
            {
                var importAppointmentRequest =
                    ServiceFactory.Calendar(_adminName, false).Events.Import(gAppointment.GetEvent(), calendarId);
                importAppointmentRequest.SupportsAttachments = true;
                if (gAppointment.GetEvent().ConferenceData != null)
                {
                    importAppointmentRequest.ConferenceDataVersion = 1;
                }
                
                return (importAppointmentRequest.ExecuteWithRetry(_appConfig));
            }
        }

        /// <summary>
        /// create a Google Calendar based on an InternalCalendar
        /// </summary>
        /// <param name="currentCalendar"></param>
        /// <returns></returns>
        private static Calendar CreateCalendar(InternalCalendar currentCalendar)
        {
            // Only the name and, when TzId is non-empty, the time zone are set; other calendar
            // fields keep their defaults.
            Calendar calendar = new Calendar();
            calendar.Summary = currentCalendar.Name;
            if (!string.IsNullOrEmpty(currentCalendar.TzId))
            {
                calendar.TimeZone = currentCalendar.TzId;
            }

            return calendar;
        }

        private void AddCalendarAcls(InternalCalendar currentCalendar, CalendarListEntry calendarListEntry)
        {
            // Empty shared-user strings are skipped; each other string is parsed into a SharedUser
            // and turned into one ACL rule.
            Logger.Debug("Adding {0} ACLs to {1}", currentCalendar.SharedUsers.Count, calendarListEntry.Id);

            foreach (var s in currentCalendar.SharedUsers)
            {
                if (!string.IsNullOrEmpty(s))
                {
                    AddAclItem(SharedUser.FromString(s), calendarListEntry);
                }
            }
        }

        /// <summary>
        /// Inserts one ACL rule on the calendar: a domain-wide reader rule when addDefault is set,
        /// otherwise a user rule with a role mapped from the user's rights.
        /// </summary>
        private void AddAclItem(SharedUser user, CalendarListEntry calendarListEntry, bool addDefault = false)
        {
            if (user == null)
            {
                return;
            }

            AclRule rule = null;
            if (addDefault)
            {
                rule = new AclRule
                {
                    Scope = new AclRule.ScopeData
                    {
                        Type = "domain", Value = _appConfig.GMailDomain
                    },
                    Role = "reader"
                };
            }
            else
            {
                var emailAddress = user.EmailAddress;

                // The address is domain-mapped first, so the comparison with _adminName below uses
                // the target-domain form.
                DomainReplacer.ReplaceDomainAddreses(ref emailAddress, DomainReplacementType.AdminOnAuthenticatedScope,
                    _appConfig);

                // No rule is added for _adminName itself, the identity that all calendar calls act
                // as.
                if (string.Equals(emailAddress, _adminName))
                {
                    Logger.Debug("Skipping sharing with {0} which is the GMailAdminName ", emailAddress);

                    return;
                }

                rule = new AclRule
                {
                    Scope = new AclRule.ScopeData
                    {
                        Type = "user", Value = emailAddress
                    },
                    Role = GetRoleForShareUser(user)
                };
            }


            try
            {
                Logger.Debug("Adding Rule {0}", JsonConvert.SerializeObject(rule));
                var aclRuleRequest = ServiceFactory.Calendar(_adminName, false).Acl.Insert(rule,
                    calendarListEntry.Id);
                aclRuleRequest.SendNotifications = _appConfig.SendCalendarSharingNotifications;
                // Conflict is in the retry list with ReturnBehaviour.Null. Any failure is only
                // logged as a warning, so one bad rule does not stop the migration.
                aclRuleRequest.ExecuteWithRetry(_appConfig, new List<HttpStatusCode>
                        {
                            HttpStatusCode.Conflict
                        },
                    ReturnBehaviour.Null);
                Logger.Debug("Added Rule");
            }
            catch (Exception e)
            {
                var be = new StringBuilder();
                be.Append(e.Message);
                if (e.InnerException != null)
                {
                    be.Append(':');
                    be.Append(e.InnerException.Message);
                }

                Logger.Warn(e, "Error setting ACL for Calendar {0} [{1}]: {2}", calendarListEntry.Summary,
                    calendarListEntry.Id, be);
            }
        }

        private string GetRoleForShareUser(SharedUser user)
        {
            // Checked from strongest to weakest, and each mask test needs all bits of the
            // constant. A mask holding every RIGHTS_EDIT bit but not every RIGHTS_ALL bit gives
            // "writer"; a user matching no test still gets "reader".
            if ((user.SecurityMask & InternalCalendar.RIGHTS_ALL) == InternalCalendar.RIGHTS_ALL ||
                user.PermissionLevel == CalendarPermissionLevel.CoOwner)
            {
                return "owner";
            }

            if ((user.SecurityMask & InternalCalendar.RIGHTS_EDIT) == InternalCalendar.RIGHTS_EDIT ||
                user.PermissionLevel == CalendarPermissionLevel.Editor ||
                user.PermissionLevel == CalendarPermissionLevel.AuthoredItemsDeleter)
            {
                return "writer";
            }

            if ((user.SecurityMask & InternalCalendar.RIGHTS_READ) == InternalCalendar.RIGHTS_READ)
            {
                return "reader";
            }

            if ((user.SecurityMask & InternalCalendar.RIGHTS_FREE_BUSY) == InternalCalendar.RIGHTS_FREE_BUSY)
            {
                return "freeBusyReader";
            }

            return ("reader");
        }

        /// <summary>
        /// get Calendar Entries for import. Items from a Calendar Source Id are preferred, if given
        /// </summary>
        private TableEntry[] GetCalendarEntries(string calendarName, string calendarSourceId, IDbAccess dam)
        {
            // A non-empty source id selects rows by CalendarSourceId; otherwise rows are selected
            // by CalendarName.
            if (!string.IsNullOrEmpty(calendarSourceId))
            {
                Logger.Trace("Get Calendar Entries with proper source Id -> {0}", calendarSourceId);
                return dam.GetEntries(TableEntry.DEFAULT_TABLE_NAME, _domainMappedName, "CalendarSourceId",
                    calendarSourceId);
            }

            Logger.Trace("Get Calendar Entries by matching Name '{0}'", calendarName);
            return dam.GetEntries(TableEntry.DEFAULT_TABLE_NAME, _domainMappedName, "CalendarName",
                calendarName);
        }

        /// <summary>
        /// True for items with no RDate or ExDate rules, including items with plain repeat rules,
        /// which can therefore go through the batch path.
        /// </summary>
        private bool CheckForNonRecurringItem(GoogleEventMapper gAppointment)
        {
            return CheckRecurrenceStatus(gAppointment.GetEvent().Recurrence) ? true : false;
        }

        /// <summary>
        /// The inverse of CheckForNonRecurringItem, so each item goes to exactly one of the two
        /// paths in RunAppointments.
        /// </summary>
        private bool CheckForRecurringItem(GoogleEventMapper gAppointment)
        {
            return CheckRecurrenceStatus(gAppointment.GetEvent().Recurrence) ? false : true;
        }

        #endregion
    }
}
