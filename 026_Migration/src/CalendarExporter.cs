/*
 * Exports a user's calendars from an Exchange Web Services mailbox into internal calendar and
 * appointment records. ExportCalendars first saves one InternalCalendar for each calendar folder
 * the folder scanner returns, optionally with its sharing permissions. It then passes the same
 * folders to the base class's ExportFolderItems with a start/end date restriction, and
 * ExportAppointment is the callback for each item. ExportAppointment skips items already in
 * migration history or already seen by this instance. For meetings it may briefly impersonate the
 * organizer to take attendee lists from the organizer's copy. It then converts the appointment and
 * saves it along with a result record.
 */
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using mireza.Common;
using mireza.Common.DI;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using UserConfiguration = mireza.Migration.Core.UserConfiguration;

/// <summary>
/// One instance holds a single service connection, user and folder scanner, so it serves one user's
/// export.
/// </summary>
internal sealed class CalendarExporter : ExchangeFolderExporter
{
    /// <summary>
    /// Passed to the appointment conversion so that item categories resolve against the mailbox's
    /// category list.
    /// </summary>
    private readonly CategoryManager categoryConfiguration;

    /// <summary>
    /// Item ids already handed to ExportAppointment by this instance; Add returning false marks a
    /// repeat, so an appointment met more than once is exported only once.
    /// </summary>
    private readonly HybridSet<string> exportedCalendarItems = new HybridSet<string>(false);

    /// <summary>
    /// Fills base-class fields; the user's ImportName becomes _userId, the key under which every
    /// calendar, appointment and result record is saved.
    /// </summary>
    public CalendarExporter(Configuration configuration, ExchangeService sourceService, UserConfiguration user, ExchangeFolderScanner folderModelSource, CategoryManager categoryConfiguration) : base(configuration)
    {
        exchangeService = sourceService;
        _user = user;
        _userId = user.ImportName;
        exportState = folderModelSource;
        this.categoryConfiguration = categoryConfiguration;
    }

    private static readonly Logger logger = LogManager.GetLogger(nameof(CalendarExporter));
    public void ExportCalendars(UserStatistics statistics)
    {
        try
        {
            logger.Debug("Process");
            // The same folder list is used twice: first to save calendar records, then to export
            // items, so calendar records exist before their appointments are saved.
            List<ExchangeFolder> calendars = this.exportState.GetCalendarFolders();
            logger.Debug("calendars.Count: {0}", calendars.Count);
            foreach (ExchangeFolder cal in calendars)
            {
                this.ProcessCalendar(cal);
            }

            // An appointment passes only if it starts at or after AppointmentsFromDate and ends at
            // or before AppointmentsToDate, so one crossing either bound is left out by the query;
            // ExportAppointment checks the range again after conversion.
            IsGreaterThanOrEqualTo isGreaterThanOrEqualTo = new IsGreaterThanOrEqualTo(AppointmentPropertyPath.StartTime, this._configuration.AppointmentsFromDate);
            IsLessThanOrEqualTo isLessThanOrEqualTo = new IsLessThanOrEqualTo(AppointmentPropertyPath.EndTime, this._configuration.AppointmentsToDate);
            And restriction = new And(isGreaterThanOrEqualTo, isLessThanOrEqualTo);

            // The extended property set is requested only under the same conditions in which
            // ExportAppointment later reads extended properties (attendee status or a resource
            // user, plus impersonation); otherwise the base set suffices.
            List<PropertyPath> properties = (this._configuration.ExchangeWsMigrateNonOrganizerAttendeeStatus || this._user.ExportObjectType == UserType.Resource)
                && this._configuration.ExchangeWsCredentialMethodExport == ExchangeCredentialMethod.Impersonation
                ? PropertyPathSets.GetExtendedItemProperties()
                : PropertyPathSets.GetItemBaseProperties();

            this.ExportFolderItems(statistics, calendars, properties, restriction, this.ExportAppointment);
        }
        catch (Exception ex)
        {
            // Logged and rethrown so the caller stops this user's export; per-item failures are
            // caught inside ExportAppointment and never reach here.
            logger.Warn(ex, "Exchange_Export_Fail: {0}", ex.Message);
            // abort process
            throw;
        }
    }
    /// <summary>
    /// Builds and saves the calendar record for one folder; its Id and Name must agree with the
    /// CalendarName that ExportAppointment gives the folder's appointments.
    /// </summary>
    private void ProcessCalendar(ExchangeFolder cal)
    {
        InternalCalendar calendar = new InternalCalendar(this._configuration, this._userId)
        {
            UserId = this._userId
        };
        // The default calendar gets a fixed id from ImportName and ImportDomain, e.g. "jdoe" and
        // "example.org" give "jdoe-example.org". Other folders use their display name as both id
        // and name, so two secondary calendars with the same name share one id.
        if (cal.FolderType == BasicFolderType.Calendar)
        {
            calendar.Id = this._user.ImportName + "-" + this._configuration.ImportDomain; // joined by "-" as 006's CalendarMigrator builds it
            if (this._configuration.IsDeprovisioningMode
            && !string.IsNullOrEmpty(this._configuration.Deprovisioning.OfficeCalendarFolderName))
            {
                calendar.Name = this._configuration.Deprovisioning.OfficeCalendarFolderName;
                logger.Debug("using Deprovisioning.DestinationCalendarFolderName: {0}", this._configuration.Deprovisioning.OfficeCalendarFolderName);
            }
            else
            {
                calendar.Name = InternalCalendar.MAIN_CALENDAR;
            }
        }
        else
        {
            calendar.Id = cal.Name;
            calendar.Name = cal.Name;
        }
        // Sharing entries are read only when MigrateCalendarACLs is set; each is stored in the
        // string form produced by SharedUser.ToString.
        if (this._configuration.MigrateCalendarACLs)
        {
            List<string> sharedUsers = this.GetCalendarMembers(cal);
            foreach (string su in sharedUsers)
            {
                calendar.SharedUsers.Add(su);
            }
        }
        calendar.Save();
    }
    /// <summary>
    /// Re-fetches the folder to read its permission set and maps each entry to a rights mask. Any
    /// exception is logged, and the users collected before it are returned, possibly none.
    /// </summary>
    private List<string> GetCalendarMembers(ExchangeFolder cal)
    {
        List<string> sharedUsers = new List<string>();
        try
        {
            CalendarFolder calendarFolder = this.exchangeService.GetFolder<CalendarFolder>(cal.FolderId, DefaultShape.Default);

            if (calendarFolder != null && calendarFolder.PermissionSet != null && calendarFolder.PermissionSet.Permissions != null)
            {
                foreach (CalendarPermission permission in calendarFolder.PermissionSet.Permissions)
                {
                    // Entries with no user id or no valid primary SMTP address are skipped.
                    if (permission.UserId != null && !string.IsNullOrEmpty(permission.UserId.PrimarySmtpAddress) && StringUtil.IsValidEmail(permission.UserId.PrimarySmtpAddress))
                    {
                        // A base level comes from ReadItems, then add, subfolder, delete and edit
                        // bits are ORed in. Under ReadItems None the mask stays RIGHTS_NONE even
                        // if create or edit rights exist, since those bits are only added in the
                        // else branch. Example: FullDetails with CanCreateItems and EditItems
                        // Owned gives RIGHTS_READ | RIGHTS_ADD | RIGHTS_EDIT_OWN.
                        int rights = InternalCalendar.RIGHTS_NONE;
                        if (permission.ReadItems == CalendarPermissionReadAccess.None)
                        {
                            rights = InternalCalendar.RIGHTS_NONE;
                        }
                        else
                        {
                            if (permission.ReadItems == CalendarPermissionReadAccess.FullDetails)
                            {
                                rights = InternalCalendar.RIGHTS_READ;
                            }
                            else if (permission.ReadItems == CalendarPermissionReadAccess.TimeOnly)
                            {
                                rights = InternalCalendar.RIGHTS_FREE_BUSY;
                            }
                            else if (permission.ReadItems == CalendarPermissionReadAccess.TimeAndSubjectAndLocation)
                            {
                                rights = InternalCalendar.RIGHTS_FREE_BUSY_DETAIL;
                            }
                            if (permission.CanCreateItems)
                            {
                                rights |= InternalCalendar.RIGHTS_ADD;
                            }
                            if (permission.CanCreateSubFolders)
                            {
                                rights |= InternalCalendar.RIGHTS_ADD_FOLDER;
                            }
                            if (permission.DeleteItems == PermissionAction.All)
                            {
                                rights |= InternalCalendar.RIGHTS_DELETE;
                            }
                            if (permission.DeleteItems == PermissionAction.Owned)
                            {
                                rights |= InternalCalendar.RIGHTS_DELETE_OWN;
                            }
                            if (permission.EditItems == PermissionAction.All)
                            {
                                rights |= InternalCalendar.RIGHTS_EDIT;
                            }
                            if (permission.EditItems == PermissionAction.Owned)
                            {
                                rights |= InternalCalendar.RIGHTS_EDIT_OWN;
                            }
                        }
                        // Only entries whose combined mask is numerically at least RIGHTS_READ are
                        // kept.
                        if (rights >= InternalCalendar.RIGHTS_READ)
                        {
                            SharedUser su = new SharedUser
                            {
                                EmailAddress = permission.UserId.PrimarySmtpAddress,
                                SecurityMask = rights
                            };
                            // The permission level's enum name is offered as text alongside the
                            // mask.
                            su.TrySetPermissionLevel(permission.Level.ToString());
                            logger.Debug("GetCalendar Member: {0}", su);
                            sharedUsers.Add(su.ToString());
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            logger.Warn(ex, "GetCalendarMembers failed: {0}", ex.Message);
        }
        return sharedUsers;
    }
    /// <summary>
    /// Called by ExportFolderItems once per item that matched the restriction.
    /// </summary>
    private void ExportAppointment(Item item, UserStatistics statistics, ExchangeFolder folder)
    {

        Appointment recurring = null;
        Appointment primary;
        // The stored id combines the server item id with the user; a null id is skipped without
        // writing any result record.
        string itemId = ExchangeAppointment.FormatItemId(item.ItemId, this._userId);
        logger.Debug(itemId);
        if (itemId == null)
        {
            logger.Warn("itemId == null");
            return;
        }

        // History is checked first, so items migrated in earlier runs are recorded as already
        // migrated without being fetched again.
        if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(this._configuration, this._userId, itemId))
        {
            logger.Debug("HadHistoryResult(itemId={0})", itemId);
            ItemResult.SaveAlreadyMigratedResult(this._configuration, statistics, itemId, this._userId,
                MessageType.Appointment, true);
            return;
        }

        string type = item.ItemClass ?? string.Empty;

        // The item class must equal "IPM.Appointment" exactly (case-sensitive) or start with
        // "IPM.Appointment." ignoring case; any other class is skipped without a result record.
        if (!type.Equals("IPM.Appointment") && !type.StartsWith("IPM.Appointment.", StringComparison.InvariantCultureIgnoreCase))
        {
            logger.Debug("not IPM.Appointment: {0}: {1}", item.ItemId, item.ItemClass);
            return;
        }
        ItemResultExport result = new ItemResultExport(_configuration, _userId)
        {
            Id = itemId,
            UserId = this._userId,
            DetailedType = MessageType.Appointment.ToString()
        };
        // The repeat check comes after the result object is built but before anything is saved, so
        // a repeated item leaves no record.
        if (!this.exportedCalendarItems.Add(itemId))
        {
            return;
        }
        bool success = true;
        try
        {
            // If an appointment record with this id already exists, nothing is fetched or saved
            // again. Because success stays true, the item is still saved as a successful result
            // and counted.
            if (this.CanUpdate_MasterWithMissingOrganizer(itemId, this._userId))
            {
                logger.Warn("CanUpdateMasterWithMissingOrganizer: {0}", itemId);
            }
            else
            {
                recurring = null;
                primary = null;
                bool isOrganizer = false;
                bool isDelegate = false;
                string organizer = null;
                string cleanGlobalObjectId = null;
                // The organizer lookup runs only for attendee-status or resource exports under
                // impersonation, and only for the default calendar folder.
                if (this._configuration.ExchangeWsMigrateNonOrganizerAttendeeStatus || this._user.ExportObjectType == UserType.Resource)
                {
                    if (this._configuration.ExchangeWsCredentialMethodExport == ExchangeCredentialMethod.Impersonation
                        && folder.FolderType == BasicFolderType.Calendar)
                    {

                        ExtendedProperty appointmentStateExtendedProperty = item.ExtendedProperties[MapiPropertyDefinitions.PropertyId33303];
                        int intAppointmentState;
                        bool isCanceled = false;
                        // The state value is parsed as an integer and tested against the
                        // IsCancelled bit; a missing or unparsable value counts as not cancelled.
                        // Cancelled items skip the organizer lookup and are exported from the
                        // user's own copy.
                        if (appointmentStateExtendedProperty != null && Int32.TryParse(appointmentStateExtendedProperty.Value, out intAppointmentState))
                        {
                            isCanceled = ((intAppointmentState & Convert.ToInt32(CalendarStateFlags.IsCancelled)) == Convert.ToInt32(CalendarStateFlags.IsCancelled));
                        }
                        if (!isCanceled)
                        {
                            // The user counts as the organizer when the response type value equals
                            // "Organizer" exactly.
                            ExtendedProperty responseTypeExtendedProperty = item.ExtendedProperties[MapiPropertyDefinitions.PropertyTag3102];
                            if (responseTypeExtendedProperty != null
                                && "Organizer".Equals(responseTypeExtendedProperty.Value))
                            {
                                isOrganizer = true;
                                logger.Debug("object is organizer: {0}", item.ItemId);
                            }
                            // check for delegate
                            ExtendedProperty owner = item.ExtendedProperties[MapiPropertyDefinitions.PropertyTag23809];
                            // A valid email in the owner value becomes the organizer address. When
                            // the user is not the organizer, it is a delegate case if that
                            // address's domain matches the export domain or the address resolves
                            // to a configured user.
                            if (owner != null
                                && !string.IsNullOrEmpty(owner.Value)
                                )
                            {
                                if (StringUtil.IsValidEmail(owner.Value))
                                {
                                    organizer = owner.Value;
                                    if (!isOrganizer)
                                    {
                                        string organizerDomain = StringUtil.GetEmailDomainPart(organizer, out bool isValidEmail);
                                        if (isValidEmail && !string.IsNullOrEmpty(organizerDomain))
                                        {
                                            if (organizerDomain.Equals(this._configuration.ExchangeWsDomainNameExport, StringComparison.OrdinalIgnoreCase)
                                                || this._configuration.LocateUserFromExportName(organizer) != null)
                                            {
                                                isDelegate = true;
                                            }
                                        }
                                    }
                                }
                            }

                            // check for organizer missing from attendees.
                            ExtendedProperty extendedProperty = item.ExtendedProperties[MapiPropertyDefinitions.PropertyId35];
                            if (extendedProperty != null
                                && !string.IsNullOrEmpty(extendedProperty.Value)
                                )
                            {
                                // This id is what links the user's copy to the organizer's copy in
                                // the lookup below.
                                cleanGlobalObjectId = extendedProperty.Value;
                            }

                            // The organizer mailbox is searched only when the user is not the
                            // organizer, the delegate test passed, and both the organizer address
                            // and the global object id are known.
                            if (!isOrganizer && isDelegate && organizer != null && cleanGlobalObjectId != null)
                            {
                                // The current impersonation is saved first and restored in
                                // finally, even on failure, so later calls act as the user again.
                                // A failed lookup leaves primary null, and the user's own copy is
                                // used.
                                string priorImpersonationEmail = this.exchangeService.Service.ImpersonationEmail;
                                try
                                {
                                    // make sure that we can get the actual details, due to the Out-of-office settings.
                                    this.exchangeService.Service.ApplyImpersonation(this._userId, organizer, this._user.ObjectType);
                                    ItemId itemOrganizer = this.exchangeService.GetAppointmentByCleanGlobalObjectId(cleanGlobalObjectId, DefaultShape.Default);
                                    if (itemOrganizer != null)
                                    {
                                        logger.Debug("GetAppointmentByCleanGlobalObjectId: {0}", item.ItemId);
                                        primary = this.exchangeService.GetAppointment(itemOrganizer, DefaultShape.Default);
                                    }

                                }
                                catch (Exception)
                                {
                                    logger.Warn("GetAppointmentByCleanGlobalObjectId failed: {0}: {1}", item.ItemId, priorImpersonationEmail);
                                    primary = null;
                                }
                                finally
                                {
                                    this.exchangeService.Service.ApplyImpersonation(this._userId, priorImpersonationEmail, this._user.ObjectType);
                                }
                            }
                        }
                    }
                }

                // For resource users, a found organizer copy replaces the user's copy outright and
                // primary is cleared. Otherwise the user's own item is fetched, and an organizer
                // copy only supplies attendees below.
                if (this._user.ExportObjectType == UserType.Resource && primary != null)
                {
                    recurring = primary;
                    primary = null;
                }
                else
                {
                    logger.Debug("GetAppointment: {0}", item.ItemId);
                    recurring = this.exchangeService.GetAppointment(item.ItemId, DefaultShape.Default);
                }

                if (primary != null)
                {
                    // Each attendee list is replaced only when both copies have a non-empty list;
                    // an empty list on either side leaves the user's copy unchanged.
                    if (recurring.RequiredAttendees != null && recurring.RequiredAttendees.Count > 0
                        && primary.RequiredAttendees != null && primary.RequiredAttendees.Count > 0)
                    {
                        recurring.RequiredAttendees.Clear();
                        recurring.RequiredAttendees.AddAll(primary.RequiredAttendees);
                    }
                    if (recurring.OptionalAttendees != null && recurring.OptionalAttendees.Count > 0
                        && primary.OptionalAttendees != null && primary.OptionalAttendees.Count > 0)
                    {
                        recurring.OptionalAttendees.Clear();
                        recurring.OptionalAttendees.AddAll(primary.OptionalAttendees);
                    }

                }
                // _appointmentMessage is an instance field overwritten for every item.
                this._appointmentMessage = ExchangeAppointment.ConvertToInternal(this._configuration, recurring, this.exchangeService, this.categoryConfiguration, this._userId);

                // Out of range after conversion means a return with no result record; the id stays
                // in exportedCalendarItems, so it is not retried by this instance.
                if (!AppointmentFilter.CheckAppointmentDateIsInRange(this._configuration,
                    this._appointmentMessage))
                {
                    return;
                }

                string calendarFolderName = string.Empty;

                if (this._configuration.IsDeprovisioningMode
                    && folder.FolderType == BasicFolderType.Calendar
                    && !string.IsNullOrEmpty(this._configuration.Deprovisioning.OfficeCalendarFolderName))
                {
                    calendarFolderName = this._configuration.Deprovisioning.OfficeCalendarFolderName;
                    logger.Debug("using Deprovisioning.DestinationCalendarFolderName: {0}", this._configuration.Deprovisioning.OfficeCalendarFolderName);
                }
                else
                {
                    // These names match the ones ProcessCalendar gave, so the appointment attaches
                    // to the calendar record saved earlier.
                    calendarFolderName = folder.FolderType == BasicFolderType.Calendar ? InternalCalendar.MAIN_CALENDAR : folder.Name;
                }

                this._appointmentMessage.CalendarName = calendarFolderName;
                result.Details = string.Format("calendarItem: {0}", this._appointmentMessage.Title);
                success = this._appointmentMessage.Save();
                // Incremented after every save attempt, whether Save returned true or false.
                this.pendingCount++;
            }

            // When Save returns false, no result record is written and no counter changes.
            if (success)
            {
                result.Save(saveResult: true);
                statistics.AppointmentExportSuccess++;
            }
        }
        catch (Exception ex)
        {
            // Any exception from fetching, restoring impersonation, conversion or saving is
            // recorded with code 500 and its message and counted as a failure; the folder loop
            // goes on.
            statistics.AppointmentExportFailure++;
            result.Code = 500;
            result.Reason = ex.Message;
            result.Save();
            logger.Warn("ExportAppointment failed: {0}: {1}", itemId, ex.Message);
        }
    }

    /// <summary>
    /// True only when an appointment record with this id already exists for the user.
    /// </summary>
    private bool CanUpdate_MasterWithMissingOrganizer(string itemId, string userId)
    {
        InternalAppointment ims = new InternalAppointment(_configuration, userId)
        {
            Id = itemId
        };
        return ims.Exists();
    }
}
