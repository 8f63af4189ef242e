/*
 * Exports one user's Google calendar events into local migration records through the Calendar v3
 * API. The constructor picks the account to act as, builds a calendar service for it and, when
 * attachments are migrated, a Drive downloader. ProcessCalendars lists calendars, saving
 * InternalCalendar records with shared users taken from each ACL, then pages through the events of
 * each selected calendar. Recurring instances are grouped under their parent before each parent
 * goes to GMailItemExporter. ProcessResourceCalendar does the same for a resource looked up by
 * export name, and a caller-supplied HybridSet keeps a composed event key from being exported
 * twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Google.Export;

using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;

using Newtonsoft.Json;

using NLog;

using Event = Google.Apis.Calendar.v3.Data.Event;


namespace mireza.Migration.Google
{
  /// <summary>
  /// Export calendar data using Calendar v3 API from Google
  ///    https://developers.google.com/google-apps/calendar/v3/reference
  /// </summary>
  internal partial class GoogleCalendarV3Exporter : IGoogleCalendarExporter
  {
    /// <summary>
    /// Account that every API call acts as; also compared, case-sensitively, with owner-role ACL
    /// addresses in SetCalendarsPermissions.
    /// </summary>
    private readonly string calendarOwner;

    private readonly UserConfiguration currentUserConfiguration;

    private readonly string currentUserId;
    private readonly CalendarService currentUserService;

    /// <summary>
    /// Set shared with the caller by reference; a key added here blocks any later export of the
    /// same key in ProccessParentTask.
    /// </summary>
    private readonly HybridSet<string> exportStatisticsCollector;

    private readonly Configuration exportConfiguration;

    /// <summary>
    /// Null unless attachment migration is enabled; it is passed unchanged to
    /// ProcessAppointmentMessageV3 either way.
    /// </summary>
    private readonly GoogleDriveFileDownloadService filedownloader;
    private static readonly Logger log = LogManager.GetLogger("GoogleCalendarV3Exporter");

    public GoogleCalendarV3Exporter(Configuration configuration, UserConfiguration userConfiguration,
                                    ref HybridSet<string> processedItems)
    {
      exportConfiguration = configuration;
      currentUserConfiguration = userConfiguration;
      currentUserId = currentUserConfiguration.ImportName;
      exportStatisticsCollector = processedItems;

      // A User object acts as its own Google address; any other object type acts through the
      // configured export admin.
      calendarOwner =
        currentUserConfiguration.ObjectType.Equals(UserType.User)
          ? GoogleAddressUtil.GetEmail(userConfiguration, configuration, Direction.Export)
          : configuration.GoogleExportAdminName;


      var serviceFactory = new GoogleServiceFactory(configuration);

      currentUserService = serviceFactory.Calendar(calendarOwner, true);

      if (configuration.MigrateGoogleApointmentAttachments)
      {
        var driveService = serviceFactory.Drive(calendarOwner, true);
        filedownloader = new GoogleDriveFileDownloadService(configuration, driveService, currentUserId, calendarOwner, true);
      }
    }

    #region IGoogleCalendarExporter Members

    /// <summary>
    /// Reads the calendar whose id is the owner's address, so the result is the time zone of that
    /// account's primary calendar.
    /// </summary>
    public string GetMainCalendarTimezone()
    {
      return currentUserService
        .Calendars.Get(calendarOwner).ExecuteWithRetry(
                                                       exportConfiguration).TimeZone;
    }

    public void ProcessCalendars(UserStatistics userExportStatistics)
    {
      log.Debug("ProcessingCalendars");
      userExportStatistics.UpdateStatus("ProcessCalendars", MigrationState.InProgress);

      log.Debug("Get Calendar List");

      // Keys are MAIN_CALENDAR for the primary calendar and the summary for each kept import
      // calendar.
      var userCalendars = GetUserCalendars();

      log.Debug($"Calendars {userCalendars.Keys.Count} found.");
      foreach (var calendarKey in userCalendars.Keys)
      {
        log.Debug($"Calendar Key={calendarKey}, CalendarListEntry=" + JsonConvert.SerializeObject(userCalendars[calendarKey]));
      }

      foreach (var calendarKey in userCalendars.Keys)
      {
        var isMainCalendar = calendarKey.Equals(InternalCalendar.MAIN_CALENDAR);
        // Only the main calendar is exported unless MigrateAllCalendars is set; the status text
        // shows "MAIN" in place of the key.
        if (isMainCalendar || exportConfiguration.MigrateAllCalendars)
        {
          userExportStatistics.UpdateStatus($"ProcessCalendar {(isMainCalendar ? "MAIN" : calendarKey)}",
                                            MigrationState.InProgress);

          log.Debug("Processing {0}", isMainCalendar ? "MAIN" : calendarKey);
          ExportCalendarItems(userExportStatistics, userCalendars[calendarKey].Id, calendarKey, isMainCalendar);
        }
      }
    }

    /// <summary>
    /// The resource's email is resolved through the admin account, and a missing resource throws
    /// before anything is saved. The saved record's Id is the resource email, the concatenator and
    /// the user id, and its events are exported as the main calendar.
    /// </summary>
    public void ProcessResourceCalendar(UserStatistics userExportStatistics)
    {
      log.Debug("ExportResourceRoomCalendar");

      var resourceService = new GoogleCalendarResourceService(exportConfiguration,
                                                              exportConfiguration.GoogleExportAdminName, true);

      var calendarResorucesEmail = resourceService.GetResourceEmail(currentUserConfiguration.ExportName);
      if (calendarResorucesEmail == null)
      {
        log.Warn("Calenddar Resource not found");
        throw new GoogleImporterException("Calenddar Resource not found!");
      }

      var resourceCalendar = new InternalCalendar(exportConfiguration, currentUserId)
                             {
                               Id = string.Concat(calendarResorucesEmail, InternalCalendar.KEY_CONCATENATOR,
                                                  currentUserId),
                               UserId = currentUserId,
                               Name = InternalCalendar.MAIN_CALENDAR
                             };

      resourceCalendar.Save();

      ExportCalendarItems(userExportStatistics, calendarResorucesEmail, InternalCalendar.MAIN_CALENDAR, true);
    }

    #endregion

    private void ExportCalendarItems(UserStatistics userExportStatistics, string calendarToProcess, string calendarKey,
                                     bool isMainCalendar)
    {
      // The requested window is one day wider on each side than the configured range, so a range
      // from day D to day E asks for D-1 through E+1.
      var calendarListRequest = currentUserService.Events.List(calendarToProcess);
      calendarListRequest.TimeMin = exportConfiguration.AppointmentsFromDate.AddDays(-1);
      calendarListRequest.TimeMax = exportConfiguration.AppointmentsToDate.AddDays(1);

      var calendarEvents = new List<Event>();

      // Events from all pages are collected before any is processed; a null page clears the token
      // and ends the loop.
      do
      {
        var result
          = calendarListRequest
            .ExecuteWithRetry(exportConfiguration);

        if (result != null)
        {
          calendarListRequest.PageToken = result.NextPageToken;
          if (result.Items != null && result.Items.Any())
          {
            foreach (var calendarEvent in result.Items)
            {
              calendarEvents.Add(calendarEvent);
            }
          }
        }
        else
        {
          calendarListRequest.PageToken = null;
        }
      } while (!string.IsNullOrEmpty(calendarListRequest.PageToken));

      // Parents are events without a RecurringEventId; each gets the list of fetched instances
      // pointing to its Id. An instance whose parent is not among the fetched events is not
      // exported on its own.
      var parentEvents = calendarEvents.Where(e => string.IsNullOrEmpty(e.RecurringEventId));
      foreach (var parentEvent in parentEvents)
      {
        ProccessParentTask(parentEvent, calendarEvents.Where(e => parentEvent.Id.Equals(e.RecurringEventId)).ToList(),
                           calendarKey, isMainCalendar, userExportStatistics);
      }
    }

    /// <summary>
    /// Exports one parent event with its instances and records the outcome in userStatistics and an
    /// ItemResultExport.
    /// </summary>
    private void ProccessParentTask(Event googleEvent, List<Event> instancesEvents, string calendarKey,
                                    bool isMainCalendar, UserStatistics userStatistics)
    {
      var processingStart = DateTime.Now;
      log.Debug("Processing Google Event");

      var exportResult = new ItemResultExport(exportConfiguration, currentUserId);
      string calendarEventKey = null;
      try
      {
        exportResult.UserId = currentUserId;


        if (googleEvent.Summary != null)
        {
          exportResult.Details = $"Event: [{googleEvent.Summary}]";
        }

        exportResult.DetailedType = MessageType.Appointment.ToString();

        // For an event id E, user U and calendar key C, the keys are E+sep+U and E+sep+U+sep+C, so
        // one event seen in two calendars gets two distinct keys.
        var googleEventComposedKey = googleEvent.Id + InternalCalendar.KEY_CONCATENATOR + currentUserId;

        calendarEventKey = googleEventComposedKey + InternalCalendar.KEY_CONCATENATOR + calendarKey;

        exportResult.Id = calendarEventKey;

        log.Debug($"Theads composedId={calendarEventKey}");

        // An item already in migration history is recorded as already migrated and skipped before
        // it is added to the shared set or counted.
        if (MigrationHistoryManager.HadHistoryResult(exportConfiguration, currentUserId, calendarEventKey))
        {
          log.Debug($"Thread {calendarEventKey} exist on local storage");
          ItemResult.SaveAlreadyMigratedResult(exportConfiguration, userStatistics, calendarEventKey,
                                               currentUserId, MessageType.Appointment);

          return;
        }

        // Add returns false when the key was claimed earlier; the method then returns with no
        // result saved and no counter changed.
        var added = exportStatisticsCollector.Add(calendarEventKey);
        if (!added)
        {
          return;
        }

        using (var appointment = new GMailItemExporter(exportConfiguration, currentUserConfiguration,
                                                       calendarEventKey, MessageType.Appointment,
                                                       processingStart))
        {
          // An item the exporter reports as processed is not exported again, but it is still saved
          // with code 201 and counted as a success.
          if (!appointment.ItemHasBeenProcessed(currentUserId))
          {
            var appointmentProcessed = appointment.ProcessAppointmentMessageV3(googleEvent, instancesEvents,
                                                                               calendarKey, isMainCalendar,
                                                                               googleEventComposedKey, 0,
                                                                               filedownloader);

            // When processing returns false the method returns without saving a result or
            // counting; the key stays in the shared set.
            if (appointmentProcessed) appointment.Save(userStatistics);
            else return;
          }
          else
          {
            exportResult.Code = 201;
            exportResult.Reason = "A task with the same Id already was processed.";
          }

          exportResult.Save(true);
          userStatistics.AppointmentExportSuccess++;
        }
      }
      catch (Exception e)
      {
        // Any exception counts as a failure; calendarEventKey is still null if the exception came
        // before the key was composed.
        userStatistics.AppointmentExportFailure++;
        ItemExporterBase.SaveItemError(exportResult, calendarEventKey,
                                       MessageType.Appointment, e);
      }
    }

    /// <summary>
    /// Builds the key-to-entry map across all CalendarList pages and saves InternalCalendar records
    /// along the way. Only the primary calendar and import calendars the owner holds are kept.
    /// </summary>
    private Dictionary<string, CalendarListEntry> GetUserCalendars()
    {
      var result = new Dictionary<string, CalendarListEntry>();
      var calendarListRequest
        = currentUserService
          .CalendarList.List();
      do
      {
        var calendarList
          = calendarListRequest.ExecuteWithRetry(exportConfiguration);

        if (calendarList != null)
        {
          calendarListRequest.PageToken = calendarList.NextPageToken;

          if (calendarList.Items != null && calendarList.Items.Any())
          {
            foreach (var calendarListEntry in calendarList.Items)
            {
              log.Debug("Calendar Summary: {0}, {1}", calendarListEntry.Summary, calendarListEntry.Id);

              string calendarEntryKey;
              InternalCalendar internalCalendar;

              var sharedUsers = new List<string>();
              if (calendarListEntry.Primary.HasValue && calendarListEntry.Primary.Value)
              {
                // Dictionary.Add throws if a MAIN_CALENDAR entry already exists; the ACL is read
                // to collect shared users, and its result is ignored for the primary.
                result.Add(InternalCalendar.MAIN_CALENDAR, calendarListEntry);

                SetCalendarsPermissions(calendarListEntry, ref sharedUsers);
                calendarEntryKey = InternalCalendar.MAIN_CALENDAR;
              }
              else if (calendarListEntry.Id.EndsWith("importcalendar.google.com"))
              {
                // An import calendar is kept only when SetCalendarsPermissions finds the acting
                // account as its first listed owner.
                var hasCalenderPermission = SetCalendarsPermissions(calendarListEntry, ref sharedUsers);
                if (hasCalenderPermission)
                {
                  log.Debug($"{calendarListEntry.Summary} is importcalendar {calendarListEntry.Id}");
                  // Summary becomes the key, so a later import calendar with the same summary
                  // replaces the earlier one at the indexer below.
                  calendarEntryKey = calendarListEntry.Summary;
                }
                else
                {
                  log.Debug($"{calendarListEntry.Summary} was skpped {calendarListEntry.Id}");
                  continue;
                }
              }
              else
              {
                log.Debug($"{calendarListEntry.Summary} was skpped {calendarListEntry.Id}");
                continue;
              }

              result[calendarEntryKey] = calendarListEntry;
              // InternalCalendar records are saved for the primary calendar always, and for import
              // calendars only when MigrateAllCalendars is set.
              if (!(calendarListEntry.Primary.HasValue && calendarListEntry.Primary.Value)
                  && !exportConfiguration.MigrateAllCalendars) continue;

              internalCalendar = new InternalCalendar(exportConfiguration, currentUserId)
                                 {
                                   Id = calendarListEntry.Id
                                        + InternalCalendar.KEY_CONCATENATOR + currentUserId,
                                   UserId = currentUserId,
                                   Name = calendarEntryKey,
                                   BackgroundColor = calendarListEntry.BackgroundColor,
                                   ForegroundColor = calendarListEntry.ForegroundColor,
                                   SourceId = calendarListEntry.Id
                                 };

              // TzId is assigned only when the entry carries a time zone; otherwise
              // InternalCalendar keeps whatever value it was created with.
              if (!string.IsNullOrEmpty(calendarListEntry.TimeZone))
              {
                internalCalendar.TzId = calendarListEntry.TimeZone;
              }

              foreach (var sharedUser in sharedUsers)
              {
                internalCalendar.SharedUsers.Add(sharedUser);
              }

              internalCalendar.Save();
            }
          }
        }
        else
        {
          calendarListRequest.PageToken = null;
        }
      } while (!string.IsNullOrEmpty(calendarListRequest.PageToken));

      return result;
    }

    /// <summary>
    /// Adds one SharedUser string per scoped, non-ignored ACL rule across all pages. It returns
    /// true only when the first owner-role rule met is the acting account.
    /// </summary>
    private bool SetCalendarsPermissions(CalendarListEntry calendarListEntry, ref List<string> sharedUsers)
    {
      Acl acl;

      var loginIsOnSharedList = false;
      var entryIsGlobal = false;

      var calendarAclRequest = currentUserService.Acl.List(calendarListEntry.Id);

      do
      {
        // A Forbidden response yields null and ends paging, keeping what was collected so far; on
        // the first page that means no shared users and false.
        acl = calendarAclRequest.ExecuteWithRetry(exportConfiguration,
                                                  new List<HttpStatusCode> { HttpStatusCode.Forbidden },
                                                  ReturnBehaviour.Null);


        if (acl == null) break;

        calendarAclRequest.PageToken = acl.NextPageToken;

        if (acl.Items != null && acl.Items.Any())
        {
          foreach (var calendarAclRule in acl.Items.Where(AclRuleHasScope))
          {
            var userIsGlobal = GlobalPermission.Equals(calendarAclRule.Scope.Type);
            // For the global scope the constant itself stands as the address; user scopes have
            // USER_PREFIX removed from the value.
            var userEmailAddress
              = userIsGlobal
                ? GlobalPermission
                : calendarAclRule.Scope.Value.Replace(GoogleAddressUtil.USER_PREFIX, string.Empty);
            if (IsNotIgoredAddress(calendarAclRule, userIsGlobal))
            {
              int mask;
              // Roles other than the four known ones keep READ as the permission level but get
              // RIGHTS_NONE as the mask.
              var permissionLevel = CalendarPermissionLevel.READ;
              if (calendarAclRule.Role.Equals("reader"))
              {
                permissionLevel = CalendarPermissionLevel.READ;
                mask = InternalCalendar.RIGHTS_READ;
              }
              else if (calendarAclRule.Role.Equals("writer"))
              {
                permissionLevel = CalendarPermissionLevel.Editor;
                mask = InternalCalendar.RIGHTS_EDIT;
              }
              else if (calendarAclRule.Role.Equals("owner"))
              {
                permissionLevel = CalendarPermissionLevel.Owner;
                mask = InternalCalendar.RIGHTS_ALL;
              }
              else if (calendarAclRule.Role.Equals("freeBusyReader"))
              {
                permissionLevel = CalendarPermissionLevel.FreeBusyTime;
                mask = InternalCalendar.RIGHTS_FREE_BUSY;
              }
              else
              {
                mask = InternalCalendar.RIGHTS_NONE;
              }

              var calendarUser = new SharedUser
                                 {
                                   EmailAddress = userEmailAddress,
                                   SecurityMask = mask,
                                   PermissionLevel = permissionLevel
                                 };

              log.Debug($"Adding SharedUser={calendarUser} to calendar");
              // Shared users are kept as strings from SharedUser.ToString, the form later added to
              // InternalCalendar.SharedUsers.
              sharedUsers.Add(calendarUser.ToString());

              // loginIsOnSharedList flips on the first owner rule of any address, so an
              // acting-account owner rule appearing after another owner does not set the result.
              if (permissionLevel == CalendarPermissionLevel.Owner)
              {
                if (calendarOwner.Equals(userEmailAddress) && !loginIsOnSharedList)
                {
                  log.Debug($"{calendarOwner} is equals to {userEmailAddress} we can export Calendar={calendarListEntry.Summary}");
                  entryIsGlobal = true;
                }
                loginIsOnSharedList = true;
              }
            }
          }
        }
      } while (!string.IsNullOrEmpty(calendarAclRequest.PageToken));

      return entryIsGlobal;
    }
    /// <summary>
    /// Passes only rules whose scope, type and value are all present and whose type is the user or
    /// global permission constant; later code dereferences Scope without checks.
    /// </summary>
    private bool AclRuleHasScope(AclRule aclRule)
    {
      return aclRule.Scope != null
             && aclRule.Scope.Type != null
             && aclRule.Scope.Value != null
             && (UserPermission.Equals(aclRule.Scope.Type) || GlobalPermission.Equals(aclRule.Scope.Type));
    }

    /// <summary>
    /// Keeps a rule only when its domain matches GoogleExportDomain or a DomainReplacements name,
    /// ignoring case. A user scope is reduced to the part after the @ and rejected if StringUtil
    /// finds it invalid; a global scope's value is compared as given.
    /// </summary>
    private bool IsNotIgoredAddress(AclRule aclRule, bool isGlobalPermission)
    {
      var address = aclRule.Scope.Value;

      if (string.IsNullOrEmpty(address)) return false;

      // The export domain is added to the replacement names; the HashSet drops duplicates, but
      // matching below is still case-insensitive.
      var domains =
        new HashSet<string>(exportConfiguration.DomainReplacements.Select(o => o.Name))
        {exportConfiguration.GoogleExportDomain};
      if (!isGlobalPermission)
      {
        bool isValidAddress;
        address = StringUtil.GetEmailDomainPart(address, out isValidAddress);

        if (!isValidAddress) return false;
      }

      return domains.Any(s => s.Equals(address, StringComparison.OrdinalIgnoreCase));
    }
  }
}
