/*
 * Exports a user's or resource's calendars from Google Calendar into the migration store.
 * ProcessCalendars first pages through the calendar list, keeping the primary calendar plus
 * secondary ones that pass an ACL check, and saves an InternalCalendar with shared-user rights for
 * each one it migrates. It then pages through the events of the selected calendars and hands each
 * master event, with its instances, to Persist. Persist skips items found in migration history or
 * in the shared processed-item set, and otherwise delegates to GoogleAppointmentExporter and
 * updates UserStatistics. The constructor creates the calendar service, and the Drive exporter
 * when attachments are enabled, once; every later call reuses them.
 */
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Drive.v2;
using NLog;
using mireza.Common;
using mireza.Common.DI;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.MaaS;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace mireza.Migration.Google
{
    /// https://developers.google.com/google-apps/calendar/v3/reference/calendars#resource-representations
    /// https://developers.google.com/google-apps/calendar/v3/reference/events#resource-representations
    /// https://developers.google.com/google-apps/calendar/concepts/sharing#sharing_calendars
    internal sealed class GoogleCalendarExporter : IGoogleCalendarExporter
    {
        /// <summary>
        /// Account whose calendars are read: the user's export email for Google users, otherwise
        /// the export admin name. It is also compared against ACL scope values to decide whether
        /// the user owns a secondary calendar.
        /// </summary>
        private readonly string _userName;
        private readonly UserConfiguration _configuration;
        /// <summary>
        /// Import name taken from the user configuration; it is appended to every stored calendar
        /// and event id, so ids stay distinct per imported user.
        /// </summary>
        private readonly string _importName;
        private readonly CalendarService _calendarService;
        private readonly Configuration _config;
        /// <summary>
        /// Stays null unless appointment attachments are to be migrated; it is passed as is to
        /// ExportAppointment either way.
        /// </summary>
        private readonly DriveFileExporter _googleDrive;
        private static readonly Logger logger = LogManager.GetLogger(StringLookup.bpk(-1515427917));
        /// <remarks>Used to avoid processing the inexplicable duplicate items.</remarks>
        private readonly HybridSet<string> _processedItems;


        /// <summary>
        /// The processed-item set is kept by reference, so items added here are also visible to the
        /// caller and to any other exporter sharing the same set.
        /// </summary>
        public GoogleCalendarExporter(Configuration config, UserConfiguration configuration, ref HybridSet<string> processedItems)
        {
            _config = config;
            _configuration = configuration;
            _importName = _configuration.ImportName;
            _processedItems = processedItems;
            // The object type picks the account: a Google user is read through their own address,
            // any other type through the export admin account.
            _userName = _configuration.ObjectType.Equals(UserType.GoogleUser) ? GoogleAddressUtil.GetEmail(configuration, _config, Direction.Export) : _config.GoogleExportAdminName;
            var calendar = new GoogleServiceFactory(_config);
            _calendarService = calendar.Calendar(_userName, export: true);
            // The Drive service uses the same account as the calendar service, so attachments are
            // fetched with the same identity as the events.
            if (_config.MigrateGoogleApointmentAttachments == true)
            {
                var drive = calendar.Drive(_userName, true);
                _googleDrive = new DriveFileExporter(_config, drive, _importName, _userName, true);
            }
        }

        /// <summary>
        /// Fetches the calendar whose id is the user name and returns its time zone string as the
        /// service reports it.
        /// </summary>
        public string GetMainCalendarTimezone()
        {
            var c = _calendarService.Calendars.Get(_userName).ExecuteWithRetry(_config, progressMsg: StringLookup.bpk(-1515427886));
            return c.TimeZone;
        }

        /// <summary>
        /// Builds the calendar list first, which also saves InternalCalendar records, then exports
        /// events for the selected main calendar and, when MigrateAllCalendars is true, for every
        /// other listed calendar.
        /// </summary>
        public void ProcessCalendars(UserStatistics userStatistics)
        {
            logger.Debug(StringLookup.bpk(-1515427852));
            userStatistics.UpdateStatus(StringLookup.bpk(-1515428330), MigrationState.InProgress);

            logger.Debug(StringLookup.bpk(-1515428282));
            var calendarList = GetUserCalendarListEntries();

            logger.Debug(StringLookup.bpk(-1515428245), calendarList.Keys.Count);

            // Dumps every kept calendar entry as JSON for diagnostics; it has no effect on what
            // gets exported.
            foreach (var key in calendarList.Keys)
            {
                logger.Debug(StringLookup.bpk(-1515428197), key, JsonConvert.SerializeObject(calendarList[key]));
            }
            // In deprovisioning mode with a configured calendar name, that name replaces the
            // default main name; GetUserCalendarListEntries keys the primary calendar by the same
            // rule, so the equality test below still finds it.
            var selectedCalendarName = InternalCalendar.MAIN_CALENDAR;
            if (_config.IsDeprovisioningMode == true && !string.IsNullOrEmpty(_config.Deprovisioning.GoogleCalendarName))
            {
                selectedCalendarName = _config.Deprovisioning.GoogleCalendarName;
                logger.Debug(StringLookup.bpk(-1515428150), selectedCalendarName);
            }

            foreach (var calendar in calendarList.Keys)
            {
                // Formatted from the calendar id and import name, and passed on to the appointment
                // exporter as owner info.
                var infoData = string.Format(StringLookup.bpk(-1515428570), calendarList[calendar].Id, _importName);
                var isMainCalendar = calendar.Equals(selectedCalendarName);
                if ((isMainCalendar) || (_config.MigrateAllCalendars == true))
                {
                    // The main calendar is reported under a fixed looked-up label rather than its
                    // key; other calendars are reported by their key.
                    userStatistics.UpdateStatus(string.Format(StringLookup.bpk(-1515428568), (isMainCalendar ? StringLookup.bpk(-1515428536) : calendar)), MigrationState.InProgress);

                    logger.Debug(StringLookup.bpk(-1515428518), (isMainCalendar ? StringLookup.bpk(-1515428536) : calendar));
                    ProcessCalendar(userStatistics, calendarList[calendar].Id, calendar, infoData, isMainCalendar);
                }
            }
        }

        /// <summary>
        /// Process resource calendar for processing of meetings.
        /// </summary>
        public void ProcessResourceCalendar(UserStatistics userStatistics)
        {
            // Resolves the resource's calendar id through the admin account, saves a main
            // InternalCalendar for it, then exports its events as the main calendar with empty
            // owner info.
            logger.Debug(StringLookup.bpk(-1515428475));
            var resourceCalendar = new GoogleCalendarResourceService(_config, _config.GoogleExportAdminName, true);

            var resourceid = resourceCalendar.ResolveResourceEmail(_configuration.ExportName);
            if (resourceid == null)
            {
                logger.Warn(StringLookup.bpk(-1515428426));
                // A resource that cannot be resolved to an email stops the export with an
                // exception instead of exporting nothing.
                throw new GoogleImporterException(StringLookup.bpk(-1515428397));
            }
            var resourceCalendarEntry = new InternalCalendar(_config, _importName);
            // Same id scheme as user calendars: source id, looked-up separator, import name.
            resourceCalendarEntry.Id = resourceid + StringLookup.bpk(-1515413307) + _importName;
            resourceCalendarEntry.UserId = _importName;
            resourceCalendarEntry.Name = InternalCalendar.MAIN_CALENDAR;
            resourceCalendarEntry.Save();

            ProcessCalendar(userStatistics, resourceid, InternalCalendar.MAIN_CALENDAR, string.Empty, true);
        }

        /// <summary>
        /// Processes the calendar.
        /// </summary>
        /// <param name="userStatistics">The user statistics.</param>
        /// <param name="calendarid">The cal.</param>
        /// <param name="calendarName">Name of the cal.</param>
        /// <param name="ownerInfo">The owner info.</param>
        /// <param name="isMainCalendar">if set to <c>true</c> [is main calendar].</param>
        private void ProcessCalendar(UserStatistics userStatistics, string calendarid, string calendarName, string ownerInfo, bool isMainCalendar)
        {
            // Collects every event in the configured window across all pages first, then groups
            // recurring instances under their master before anything is persisted.
            var request = _calendarService.Events.List(calendarid);
            // Only the three looked-up event types are requested; other types are never returned.
            request.EventTypes = new global::Google.Apis.Util.Repeatable<string>(new List<string>()
            {
                StringLookup.bpk(-1515429342),
                StringLookup.bpk(-1515428820),
                StringLookup.bpk(-1515428804)
            });
            request.TimeMinDateTimeOffset = _config.AppointmentsFromDate.AddDays(-1); // Off by one error on the start date, so move it back one day.
            // Widened by a day on the end side as well; for example a range running from day D to
            // day T requests events from D−1 to T+1.
            request.TimeMaxDateTimeOffset = _config.AppointmentsToDate.AddDays(1);
            var rawEvents = new List<Event>();
            do
            {
                var eventresult = request.ExecuteWithRetry(_config, progressMsg: StringLookup.bpk(-1515428790));
                if (eventresult != null)
                {
                    // The next page token drives the loop; a null result clears it so the loop
                    // ends instead of repeating the same request.
                    request.PageToken = eventresult.NextPageToken;
                    if (eventresult.Items != null && eventresult.Items.Any())
                    {
                        foreach (var ev in eventresult.Items)
                        {
                            rawEvents.Add(ev);
                        }
                    }
                }
                else
                {
                    request.PageToken = null;
                }
            }
            while (!string.IsNullOrEmpty(request.PageToken));

            /*find and persist master events first*/
            var masterEvents = rawEvents.Where(e => string.IsNullOrEmpty(e.RecurringEventId)).ToList();
            {
                /*in some rare cases a master event is not returned, but we have orphan instances that reference the master event*/
                var missingMasters = rawEvents.Where(e => e.RecurringEventId != null && !rawEvents.Any(m => m.Id == e.RecurringEventId)).ToList();
                // An instance whose master is not in the fetched list is treated as a master
                // itself. Its own instance list is then built from events pointing at its id,
                // which is normally empty, so it is persisted as a single event.
                masterEvents.AddRange(missingMasters);
            }

            foreach (var masterEvent in masterEvents)
            {
                // Instances are matched by RecurringEventId equal to the master's id, so each
                // instance is handed to Persist with its master and not on its own.
                var instances = rawEvents.Where(e => masterEvent.Id.Equals(e.RecurringEventId)).ToList();
                Persist(masterEvent, instances, calendarName, ownerInfo, isMainCalendar, userStatistics);
            }

        }

        /// <summary>
        /// Processes the appointment.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="instances"></param>
        /// <param name="calendarName"></param>
        /// <param name="ownerInfo"></param>
        /// <param name="isMainCalendar"></param>
        /// <param name="userStatistics"></param>
        private void Persist(Event item, List<Event> instances, string calendarName, string ownerInfo, bool isMainCalendar, UserStatistics userStatistics)
        {
            // Start time is handed to the appointment exporter, which receives it alongside the
            // item being exported.
            var startTime = DateTime.Now;
            logger.Debug(StringLookup.bpk(-1515428768));
            ItemResultExport result = new ItemResultExport(_config, _importName);
            string eventId = null;
            try
            {
                result.UserId = _importName;
                if (item.Summary != null)
                {
                    result.Details = String.Format(StringLookup.bpk(-1515428728), item.Summary);
                }
                result.DetailedType = MessageType.Appointment.ToString();
                // evid is the event id with the import name; eventId adds the calendar name, so
                // the same Google event in two calendars gets two distinct ids for history and
                // duplicate checks.
                var evid = item.Id + StringLookup.bpk(-1515413307) + _importName;
                eventId = evid + StringLookup.bpk(-1515401441) + calendarName;
                result.Id = eventId;
                logger.Debug(StringLookup.bpk(-1515406751), eventId);
                // In deprovisioning mode, events whose visibility equals the looked-up value are
                // skipped without any result or statistic being written.
                if (_config.IsDeprovisioningMode && item.Visibility != null && item.Visibility.Equals(StringLookup.bpk(-1515429360)))
                {
                    logger.Debug(StringLookup.bpk(-1515428711), eventId);
                    return;
                }

                // Items already in migration history get an already-migrated result saved and are
                // not exported again.
                if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_config, _importName, eventId))
                {
                    logger.Debug(StringLookup.bpk(-1515428621), eventId);
                    ItemResult.SaveAlreadyMigratedResult(_config, userStatistics, eventId, _importName, MessageType.Appointment, true, true, StringLookup.bpk(-1515407098));
                    return;
                }

                // HybridSet.Add returns false for an id already seen, which drops the repeat
                // silently, with no result and no counter change.
                if (!_processedItems.Add(eventId))
                {
                    return;
                }

                using (var itemPersistExport = new GoogleAppointmentExporter(_config, _configuration, eventId, MessageType.Appointment, startTime))
                {
                    if (!itemPersistExport.ItemHasBeenProcessed(_importName))
                    {
                        // The attachment exporter may be null here when attachments are not
                        // migrated. A false return ends the method without saving a result or
                        // counting a success.
                        if (itemPersistExport.ExportAppointment(item, instances, calendarName, ownerInfo, isMainCalendar, evid, 0, _googleDrive))
                        {
                            itemPersistExport.Save(userStatistics, true);
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        // When the exporter reports the item as processed, only a result with code
                        // 201 and a looked-up reason is saved, and it is still counted as a
                        // success.
                        result.Code = 201;
                        result.Reason = StringLookup.bpk(-1515422916);
                    }
                    result.Save(true, true);
                    ++userStatistics.AppointmentExportSuccess;
                }
            }
            catch (Exception ex)
            {
                ++userStatistics.AppointmentExportFailure;
                // eventId is still null if the failure happened before it was built, so the error
                // is saved against a null id.
                ItemExporterBase.SaveItemError(result, eventId, MessageType.Appointment, ex);
            }
        }

        /// <summary>
        /// Gets the user calendar list entries.
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, CalendarListEntry> GetUserCalendarListEntries()
        {
            // Set of export email addresses of every configured user; permission checks look up
            // lower-cased ACL scope values in it.
            var internalDomains = new HashSet<string>(_config.UserConfigurations.Select(c => GoogleAddressUtil.GetEmail(c.ExportName, _config, true)));
            Dictionary<string, CalendarListEntry> calendarEntries = new Dictionary<string, CalendarListEntry>();
            var request = _calendarService.CalendarList.List();
            do
            {
                var calendarList = request.ExecuteWithRetry(_config, progressMsg: StringLookup.bpk(-1515422883));
                if (calendarList != null)
                {
                    request.PageToken = calendarList.NextPageToken;
                    if (calendarList.Items != null && calendarList.Items.Any())
                    {
                        foreach (var calendarListEntry in calendarList.Items)
                        {
                            logger.Debug(StringLookup.bpk(-1515422872), calendarListEntry.Summary, calendarListEntry.Id);
                            var sharedUsers = new List<string>();
                            string calName;
                            // The primary calendar is always kept, under the deprovisioning name
                            // or the default main name; its ACL is read only to fill sharedUsers,
                            // and the return value is ignored.
                            if (calendarListEntry.Primary == true)
                            {
                                if (_config.IsDeprovisioningMode == true && !string.IsNullOrEmpty(_config.Deprovisioning.GoogleCalendarName))
                                {
                                    calName = _config.Deprovisioning.GoogleCalendarName;
                                }
                                else
                                {
                                    calName = InternalCalendar.MAIN_CALENDAR;
                                }
                                calendarEntries.Add(calName, calendarListEntry);
                                GetUserCalendarPermissions(calendarListEntry, internalDomains, ref sharedUsers);
                            }
                            else
                            {
                                // A secondary calendar is kept only if its id ends with the
                                // looked-up suffix and the ACL scan reports that this user is the
                                // first internal owner found. All others are skipped and no
                                // InternalCalendar is saved for them.
                                if (calendarListEntry.Id.EndsWith(StringLookup.bpk(-1515426542)) && GetUserCalendarPermissions(calendarListEntry, internalDomains, ref sharedUsers))
                                {
                                    logger.Debug(StringLookup.bpk(-1515422831), calendarListEntry.Summary, calendarListEntry.Id);
                                    calName = calendarListEntry.Summary;
                                    if (calendarEntries.ContainsKey(calName) || calName.Equals(InternalCalendar.MAIN_CALENDAR) || (_config.IsDeprovisioningMode == true && calName.Equals(_config.Deprovisioning?.GoogleCalendarName)))
                                    {
                                        // A clashing summary gets the calendar id in parentheses,
                                        // e.g. a second "Team" calendar becomes "Team (id)", so
                                        // dictionary keys and saved names stay unique.
                                        calName = calName + " (" + calendarListEntry.Id + ")";
                                    }
                                }
                                else
                                {
                                    logger.Debug(StringLookup.bpk(-1515422783), calendarListEntry.Summary, calendarListEntry.Id);
                                    continue;
                                }
                            }
                            // Keys are calendar summaries; a non-primary calendar whose summary is
                            // already taken, or matches the main calendar name, is keyed with its id
                            // appended. The primary calendar was already added with Add above, so
                            // this line just reassigns the same entry.
                            calendarEntries[calName] = calendarListEntry;
                            // When MigrateAllCalendars is false, secondary calendars stay in the
                            // returned dictionary but no InternalCalendar is saved for them.
                            if (calendarListEntry.Primary != true && _config.MigrateAllCalendars == false)
                            {
                                continue;
                            }

                            var internalCalendar = new InternalCalendar(_config, _importName);
                            // Id and CalendarSourceId are built the same way (source id,
                            // separator, import name), while SourceId keeps the raw Google
                            // calendar id.
                            internalCalendar.Id = calendarListEntry.Id + StringLookup.bpk(-1515413307) + _importName;
                            internalCalendar.UserId = _importName;
                            internalCalendar.Name = calName;
                            internalCalendar.BackgroundColor = calendarListEntry.BackgroundColor;
                            internalCalendar.ForegroundColor = calendarListEntry.ForegroundColor;
                            internalCalendar.SourceId = calendarListEntry.Id;
                            internalCalendar.CalendarSourceId = calendarListEntry.Id + StringLookup.bpk(-1515413307) + _importName;
                            var calendar = internalCalendar;
                            // The time zone is copied only when present, so an empty value leaves
                            // whatever default InternalCalendar sets.
                            if (!string.IsNullOrEmpty(calendarListEntry.TimeZone))
                            {
                                calendar.TzId = calendarListEntry.TimeZone;
                            }

                            // Shared users are stored as the string form of SharedUser built
                            // during the ACL scan.
                            foreach (var userid in sharedUsers)
                            {
                                calendar.SharedUsers.Add(userid);
                            }
                            calendar.Save();
                        }
                    }
                }
                else
                {
                    request.PageToken = null;
                }
            }
            while (!string.IsNullOrEmpty(request.PageToken));
            return calendarEntries;
        }

        /// <summary>
        /// Access controls list (ACL) that corresponds to this calendar list.
        /// </summary>
        /// <param name="calendarListEntry"></param>
        /// <param name="internalDomains"></param>
        /// <param name="sharedUsers"></param>
        private bool GetUserCalendarPermissions(CalendarListEntry calendarListEntry, HashSet<string> internalDomains, ref List<string> sharedUsers)
        {
            // Fills sharedUsers with one entry per internal rule across all ACL pages, and returns
            // true only when the first internal owner found is this exporter's own user.
            var keyIsUser = false;
            bool hasDefaultSharedCalendarPermission = false;
            var request = _calendarService.Acl.List(calendarListEntry.Id);

            do
            {
                // A null response, which the call is told to give for Forbidden, ends the scan;
                // the users gathered so far are kept and the current result is returned.
                var response = request.ExecuteWithRetry(_config, new List<HttpStatusCode>() { HttpStatusCode.Forbidden }, ReturnBehaviour.Null, progressMsg: StringLookup.bpk(-1515423230));

                if (null == response)
                {
                    break;
                }
                request.PageToken = response.NextPageToken;
                if (response.Items != null && response.Items.Any())
                {
                    foreach (var ruleobj in response.Items.Where(FilterSharedCalendarRules))
                    {
                        // Public rules are recorded under the looked-up public scope value itself
                        // rather than an address; other scope values get a looked-up substring
                        // replaced.
                        var publicCal = StringLookup.bpk(-1515426262).Equals(ruleobj.Scope.Type);
                        var scopeValue = publicCal ? StringLookup.bpk(-1515426262) : ruleobj.Scope.Value.Replace(StringLookup.bpk(-1515423199), StringLookup.bpk(-1515406767));
                        if (HasValidPermission(ruleobj, publicCal))
                        {
                            // Four roles map to rights; for example the editor-like role gives
                            // Editor with RIGHTS_EDIT, while the read role gives RIGHTS_READ with
                            // level None. Any other role keeps RIGHTS_NONE and None but is still
                            // added to sharedUsers.
                            var securityMask = InternalCalendar.RIGHTS_NONE;
                            var rightsLevel = CalendarPermissionLevel.None;
                            if (ruleobj.Role.Equals(StringLookup.bpk(-1515423177)))
                            {
                                rightsLevel = CalendarPermissionLevel.Editor;
                                securityMask = InternalCalendar.RIGHTS_EDIT;
                            }
                            else if (ruleobj.Role.Equals(StringLookup.bpk(-1515396638)))
                            {
                                rightsLevel = CalendarPermissionLevel.None;
                                securityMask = InternalCalendar.RIGHTS_READ;
                            }
                            else if (ruleobj.Role.Equals(StringLookup.bpk(-1515423176)))
                            {
                                rightsLevel = CalendarPermissionLevel.Owner;
                                securityMask = InternalCalendar.RIGHTS_ALL;
                            }
                            else if (ruleobj.Role.Equals(StringLookup.bpk(-1515423156)))
                            {
                                rightsLevel = CalendarPermissionLevel.FreeBusyTime;
                                securityMask = InternalCalendar.RIGHTS_FREE_BUSY;
                            }
                            var sharedUser = new SharedUser()
                            {
                                EmailAddress = scopeValue,
                                SecurityMask = securityMask,
                                PermissionLevel = rightsLevel
                            };
                            logger.Debug(StringLookup.bpk(-1515423143), sharedUser);
                            sharedUsers.Add(sharedUser.ToString());
                            // Only the first internal owner rule is considered: once
                            // hasDefaultSharedCalendarPermission is set, later owner rules cannot
                            // set keyIsUser. The match against the user name is case-sensitive,
                            // while the set lookup uses the lower-cased value.
                            if (!publicCal && !hasDefaultSharedCalendarPermission && rightsLevel == CalendarPermissionLevel.Owner && internalDomains.Contains(scopeValue.ToLowerInvariant()))
                            {
                                if (_userName.Equals(scopeValue))
                                {
                                    logger.Debug(StringLookup.bpk(-1515423101), scopeValue, calendarListEntry.Summary);
                                    keyIsUser = true;
                                }
                                hasDefaultSharedCalendarPermission = true;
                            }
                        }
                    }
                }
            }
            while (!string.IsNullOrEmpty(request.PageToken));

            return keyIsUser;
        }

        /// <summary>
        /// Filters calendar rules of type user or domain.
        /// </summary>
        /// <param name="ruleobj"></param>
        /// <returns></returns>
        private bool FilterSharedCalendarRules(AclRule ruleobj)
        {
            // Keeps rules that have a scope with both type and value and whose type is one of two
            // looked-up values; the second is the same value the caller treats as public.
            return (ruleobj.Scope != null && ruleobj.Scope.Type != null && ruleobj.Scope.Value != null &&
                    (StringLookup.bpk(-1515396641).Equals(ruleobj.Scope.Type) || StringLookup.bpk(-1515426262).Equals(ruleobj.Scope.Type)));
        }

        /// <summary>
        /// Validates calendar permissions are for internal users.
        /// </summary>
        /// <param name="ruleobj"></param>
        /// <param name="isPublic"></param>
        /// <returns></returns>
        private bool HasValidPermission(AclRule ruleobj, bool isPublic)
        {
            // Non-public rules are reduced to the domain part of their email and public rules
            // compare their scope value directly; either must equal, ignoring case, the export
            // domain or a domain-replacement name.
            var scopeValue = ruleobj.Scope.Value;
            if (string.IsNullOrEmpty(scopeValue))
            {
                return false;
            }

            // Rebuilt from configuration on each call, so changes to DomainReplacements or
            // GoogleExportDomain apply to the next rule checked.
            var internalDomains = new HashSet<string>(_config.DomainReplacements.Select(d => d.Name))
            {
                _config.GoogleExportDomain
            };

            if (!isPublic)
            {
                bool isEmail;
                scopeValue = StringUtil.GetEmailDomainPart(scopeValue, out isEmail);
                // A scope value that is not an email address is rejected, so its rule adds nothing
                // to sharedUsers.
                if (!isEmail)
                {
                    return false;
                }
            }
            return internalDomains.Any(s => s.Equals(scopeValue, StringComparison.OrdinalIgnoreCase)); //looking for your domain
        }
    }
}
