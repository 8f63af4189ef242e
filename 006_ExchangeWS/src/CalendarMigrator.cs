/*
 * Exports a user's Exchange calendar folders and their appointments into internal calendar and
 * appointment records. ExportCalendars first saves one InternalCalendar per folder record,
 * optionally with shared users read from the folder permissions. It then calls ExportFolderItems
 * with the same folders, a date restriction and MigrateSingleAppointment as the per-item callback.
 * That callback skips items already in the migration history, items of a non-appointment class and
 * ids already seen in this run. It can also replace attendee lists with those from the organizer's
 * copy, which it reads by briefly switching the shared service's impersonated mailbox and then
 * restoring it.
 */
using mireza.Common;
using mireza.Migration.Core;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;

/// <summary>
/// A worker for Calendar migration
/// </summary>
internal sealed class CalendarMigrator : ExchangeItemExporter
{
	/// <summary>
	/// Logger for this class
	/// </summary>
	private static readonly Logger log = LogManager.GetCurrentClassLogger();

	/// <summary>
	/// Passed to AppointmentConverter for every appointment converted in this migrator.
	/// </summary>
	private readonly CategoryManager _categoryManager;

	/// <summary>
	/// ids of the appointments already handled, so that each one is migrated only once
	/// </summary>
	private readonly HybridSet<string> _seenCalendarName = new HybridSet<string>(false);

	/// <summary>
	/// Initializes the other attributes.
	/// </summary>
	/// <param name="config">Migration config</param>
	/// <param name="exchangeService">connection to export</param>
	/// <param name="user">user to import to</param>
	/// <param name="context">source of the calendar folders</param>
	/// <param name="categoryManager">categories of the migrated items</param>
	public CalendarMigrator(mireza.Migration.Core.Configuration config, mireza.Migration.ExchangeWS.ExchangeService exchangeService, mireza.Migration.Core.UserConfiguration user, FolderMapper context, CategoryManager categoryManager) : base(config)
	{
		this.exchangeService = exchangeService;
		this._user = user;
		// The import name is the key for every calendar, appointment, history and result record
		// written below.
		this._userId = user.ImportName;
		this.context = context;
		this._categoryManager = categoryManager;
	}

	#region Public Methods

	/// <summary>
	/// Migrate the calendars
	/// </summary>
	/// <param name="userStatistics">Statistics helper object</param>
	public void ExportCalendars(UserStatistics userStatistics)
	{
		try
		{
			log.Debug("Migrating calendars.");

			// The same list feeds both loops below, so every calendar record is saved before
			// ExportFolderItems starts delivering its appointments.
			var listOfCalendarsToMigrate = this.context.GetCalendarFolderRecords();

			log.Debug($"Got {listOfCalendarsToMigrate.Count} calendars.");

			// migrate the calendars
			foreach (var calendar in listOfCalendarsToMigrate)
			{
				this.MigrateCalendar(calendar);
			}

			// Set calendars
			IsLessThanOrEqualTo endTime = new IsLessThanOrEqualTo(AppointmentPropertyPath.EndTime, this._configuration.AppointmentsToDate);

			// Together with endTime, this keeps only items that start on or after
			// AppointmentsFromDate and end on or before AppointmentsToDate, so an appointment
			// crossing either boundary is not requested.
			IsGreaterThanOrEqualTo startTime = new IsGreaterThanOrEqualTo(AppointmentPropertyPath.StartTime, this._configuration.AppointmentsFromDate);

			And restriction = new And(startTime, endTime);

			// This condition mirrors the one MigrateSingleAppointment checks before it reads the
			// item's extended properties, so change the two together.
			List<PropertyPath> propertyPath = (this._configuration.ExchangeWsMigrateNonOrganizerAttendeeStatus || this._user.ExportObjectType == UserType.Resource)
				&& this._configuration.ExchangeWsCredentialMethodExport == ExchangeCredentialMethod.Impersonation
				? PropertyPathCatalog.GetItemIdentityPaths()
				: PropertyPathCatalog.GetItemSummaryPaths();

			this.ExportFolderItems(userStatistics,
				 listOfCalendarsToMigrate,
				 propertyPath,
				 restriction,
				 new ItemProcessor(this.MigrateSingleAppointment));
		}
		catch (Exception e)
		{
			log.Warn(e, $"EX: Failed to migrate calendar data, error: {e.Message}");
			// Rethrown, so a failure in any MigrateCalendar call also stops the remaining
			// calendars and the whole item export.
			throw;
		}
	}

	#endregion Public Methods

	#region Private Methods

	/// <summary>
	/// Saves the Calendar to migrate.
	/// </summary>
	private void MigrateCalendar(FolderInfo calendar)
	{
		var internalCal = new InternalCalendar(this._configuration, this._userId) { UserId = this._userId };

		// The default calendar folder gets a fixed id of import name plus import domain, e.g.
		// "jdoe" and "example.org" give "jdoe-example.org". Other folders use their folder name as
		// id, so two folders with the same name get the same id.
		if (calendar.GetFolderType() == BasicFolderType.Kalender)
		{
			internalCal.Id = this._user.ImportName + "-" + this._configuration.ImportDomain;
			internalCal.Name = InternalCalendar.MAIN_CALENDAR;
		}
		else
		{
			internalCal.Id = calendar.GetFolderName();
			internalCal.Name = calendar.GetFolderName();
		}

		if (this._configuration.MigrateCalendarACLs)
		{
			// Save permissions
			foreach (var sharedUser in this.GetSharedUsers(calendar))
			{
				internalCal.SharedUsers.Add(sharedUser);
			}
		}

		internalCal.Save();
	}

	/// <summary>
	/// Reads the permissions of a calendar folder as shared users.
	/// </summary>
	/// <param name="calendar">Calendar folder to read</param>
	/// <returns>the shared users with at least read rights</returns>
	private List<string> GetSharedUsers(FolderInfo calendar)
	{
		var sharedUsers = new List<string>();
		try
		{
			// Any error below is only logged, and the list collected up to that point is returned,
			// so the calendar is still saved with fewer or no shared users.
			CalendarFolder folder = this.exchangeService.GetFolder<CalendarFolder>(calendar.GetFolderId(), 0);
			if (folder != null && folder.PermissionSet != null && folder.PermissionSet.Permissions != null)
			{
				foreach (CalendarPermission permission in folder.PermissionSet.Permissions)
				{
					// Entries without a valid primary SMTP address are skipped, because the
					// address is the only identity kept for a shared user.
					if (permission.UserId == null || string.IsNullOrEmpty(permission.UserId.PrimarySmtpAddress) || !StringUtil.IsValidEmail(permission.UserId.PrimarySmtpAddress))
					{
						continue;
					}

					// When ReadItems is None, rights stays RIGHTS_NONE and none of the create,
					// delete or edit flags are added.
					int rights = InternalCalendar.RIGHTS_NONE;
					if (permission.ReadItems != CalendarPermissionReadAccess.None)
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

					// This compares the whole combined mask numerically with RIGHTS_READ, so
					// whether a free/busy-only entry with extra flags is kept depends on the
					// relative values of these constants.
					if (rights >= InternalCalendar.RIGHTS_READ)
					{
						var sharedUser = new SharedUser { EmailAddress = permission.UserId.PrimarySmtpAddress, SecurityMask = rights };
						sharedUser.TrySetPermissionLevel(permission.Level.ToString());
						log.Debug($"EWS: Calendar shared user {sharedUser}");
						// The list holds each shared user's string form, and MigrateCalendar adds
						// these strings to the calendar.
						sharedUsers.Add(sharedUser.ToString());
					}
				}
			}
		}
		catch (Exception e)
		{
			log.Warn(e, $"EWS: Failed to read calendar permissions, error: {e.Message}");
		}

		return sharedUsers;
	}

	/// <summary>
	/// Migrate an appointment.
	/// </summary>
	/// <param name="item">Appointment to migrate</param>
	/// <param name="userStatistics">Statistics helper object</param>
	/// <param name="currentCalendar">Calendar the Item should be migrated to</param>
	private void MigrateSingleAppointment(Item item, UserStatistics userStatistics, FolderInfo currentCalendar)
	{
		// retrieve appointment id
		string itemId = AppointmentConverter.ApplyItemIdChanges(item.ItemId, this._userId);
		log.Debug($"EWS: Itemid {itemId}");
		// A missing id returns before any item result or statistic is written.
		if (itemId == null)
		{
			log.Warn($"EWS: No Itemid!");
			return;
		}

		// check to see if the message has already been migrated
		if (MigrationHistoryManager.HadHistoryResult(this._configuration, this._userId, itemId))
		{
			// A history hit writes an "already migrated" result instead of converting the item
			// again.
			log.Debug($"EWS: Itemid {itemId} already migrated");
			ItemResult.SaveAlreadyMigratedResult(this._configuration, userStatistics, itemId, this._userId,
																		MessageType.Appointment, true, true, "Appointment already migrated");
			return;
		}

		// ensure we got an appointment and not a request/response/etc
		var itemClass = item.ItemClass ?? string.Empty;
		// The class must equal "IPM.Appointment" exactly (case-sensitive) or start with
		// "IPM.Appointment." in any case. For example "IPM.Appointment.Occurrence" passes, while
		// "IPM.Schedule.Meeting.Request" returns silently.
		if (!itemClass.Equals("IPM.Appointment") && !itemClass.StartsWith("IPM.Appointment.", StringComparison.InvariantCultureIgnoreCase))
		{
			log.Debug($"EWS: Unexpected Itemclass - got {item.ItemId} with item class {item.ItemClass}");
			return;
		}

		var itemResult = new ItemResultExport(this._configuration, this._userId)
		{
			Id = itemId,
			UserId = this._userId,
			DetailedType = MessageType.Appointment.ToString()
		};

		// Check we haven't seen this
		if (!this._seenCalendarName.Add(itemId))
		{
			// Add returns false for an id already handled in this run, and the duplicate is
			// dropped without writing its itemResult.
			return;
		}

		bool newItem = true;
		try
		{
			// An appointment already in the internal store is not reloaded from Exchange and only
			// gets a 201 result below.
			bool processItem = !this.AppointmentExists(itemId, this._userId);

			if (processItem)
			{
				Appointment appointment = null;
				Appointment organizerAppointment = null;
				bool isOrganizer = false;
				bool isInternalOrganizer = false;
				string organizerEmail = null;
				string globalObjectId = null;

				// we want to update the attendee status of this item
				if (this._configuration.ExchangeWsMigrateNonOrganizerAttendeeStatus || this._user.ExportObjectType == UserType.Resource)
				{
					// Organizer detection runs only with impersonation and only for the default
					// calendar folder, and all flags stay false otherwise.
					if (this._configuration.ExchangeWsCredentialMethodExport == ExchangeCredentialMethod.Impersonation && currentCalendar.GetFolderType() == BasicFolderType.Kalender)
					{
						// PidLidAppointmentState - a received meeting means we are not the organizer
						ExtendedProperty appointmentState = item.ExtendedProperties[MapiPropertyCatalog.PropertyId33303];
						int state;
						if (appointmentState != null && int.TryParse(appointmentState.Value, out state))
						{
							// Bit 2 set in the appointment state means a received meeting. If the
							// property is missing or cannot be parsed, isOrganizer stays false and
							// the item is treated as received.
							isOrganizer = (state & 2) != 2;
						}

						if (!isOrganizer)
						{
							ExtendedProperty internalMarker = item.ExtendedProperties[MapiPropertyCatalog.PropertyTag3102];
							if (internalMarker != null && "1".Equals(internalMarker.Value))
							{
								isInternalOrganizer = true;
								log.Debug($"EWS: Organizer of {item.ItemId} is internal");
							}

							ExtendedProperty senderAddress = item.ExtendedProperties[MapiPropertyCatalog.PropertyTag23809];
							if (senderAddress != null && !string.IsNullOrEmpty(senderAddress.Value) && StringUtil.IsValidEmail(senderAddress.Value))
							{
								organizerEmail = senderAddress.Value;
								if (!isInternalOrganizer)
								{
									bool validDomain;
									string domain = StringUtil.GetEmailDomainPart(organizerEmail, out validDomain);
									if (validDomain && !string.IsNullOrEmpty(domain))
									{
										// A sender counts as internal when its domain equals the
										// export domain or when its address maps to a configured
										// export user.
										if (domain.Equals(this._configuration.ExchangeWsDomainNameExport, StringComparison.OrdinalIgnoreCase) || this._configuration.LocateUserFromExportName(organizerEmail) != null)
										{
											isInternalOrganizer = true;
										}
									}
								}
							}

							ExtendedProperty objectIdProperty = item.ExtendedProperties[MapiPropertyCatalog.PropertyId35];
							if (objectIdProperty != null && !string.IsNullOrEmpty(objectIdProperty.Value))
							{
								globalObjectId = objectIdProperty.Value;
							}
						}

						if (!isOrganizer & isInternalOrganizer && organizerEmail != null && globalObjectId != null)
						{
							// read the organizer's copy of the meeting
							string impersonatedAddress = this.exchangeService.Service.ExchangeImpersonation.PrimarySmtpAddress;
							// The current impersonated address is kept so the finally block can
							// switch back. Otherwise later calls on the shared service would run
							// as the organizer.
							try
							{
								this.exchangeService.Service.ExchangeImpersonation = new Identity(organizerEmail);
								ItemId organizerItemId = this.exchangeService.GetAppointmentByCleanGlobalObjectId(globalObjectId, 0);
								if (organizerItemId != null)
								{
									log.Debug($"EWS: Found organizer appointment of {item.ItemId}");
									organizerAppointment = this.exchangeService.GetAppointment(organizerItemId, 0);
								}
							}
							catch (Exception)
							{
								// If the lookup fails, the user's own copy is used unchanged.
								log.Warn($"EWS: Failed to read organizer appointment of {item.ItemId}, mailbox {impersonatedAddress}");
								organizerAppointment = null;
							}
							finally
							{
								this.exchangeService.Service.ExchangeImpersonation = new Identity(impersonatedAddress);
							}
						}
					}
				}

				// For a resource mailbox, the organizer's copy replaces the appointment entirely,
				// so the attendee merge below is skipped.
				if (this._user.ExportObjectType == UserType.Resource && organizerAppointment != null)
				{
					appointment = organizerAppointment;
					organizerAppointment = null;
				}
				else
				{
					log.Debug($"EWS: Loading appointment {item.ItemId}");
					appointment = this.exchangeService.GetAppointment(item.ItemId, 0);
				}

				if (organizerAppointment != null)
				{
					// Each attendee list is copied only when both copies have a non-empty list, so
					// an empty list on either side leaves the user's list as it is.
					if (appointment.RequiredAttendees != null && appointment.RequiredAttendees.Count > 0 && organizerAppointment.RequiredAttendees != null && organizerAppointment.RequiredAttendees.Count > 0)
					{
						appointment.RequiredAttendees.Clear();
						ListExtentions.AddAll<Attendee>(appointment.RequiredAttendees, organizerAppointment.RequiredAttendees);
					}

					if (appointment.OptionalAttendees != null && appointment.OptionalAttendees.Count > 0 && organizerAppointment.OptionalAttendees != null && organizerAppointment.OptionalAttendees.Count > 0)
					{
						appointment.OptionalAttendees.Clear();
						ListExtentions.AddAll<Attendee>(appointment.OptionalAttendees, organizerAppointment.OptionalAttendees);
					}
				}

				this._appointmentMessage = AppointmentConverter.GetAppointmentMessage(this._configuration, appointment, this.exchangeService, this._categoryManager, this._userId);

				if (!AppointmentFilter.CheckAppointmentDateIsInRange(this._configuration, this._appointmentMessage))
				{
					// An appointment out of range returns without a result or statistic, but its
					// id stays in the seen set.
					return;
				}

				this._appointmentMessage.CalendarName = currentCalendar.GetFolderType() == BasicFolderType.Kalender ? InternalCalendar.MAIN_CALENDAR : currentCalendar.GetFolderName();
				itemResult.Details = $"Appointment with the title '{this._appointmentMessage.Title}' imported";
				// The return value of Save decides whether the result is written and counted as a
				// success. PageSize is incremented for every converted appointment, whatever Save
				// returns.
				newItem = this._appointmentMessage.Save();
				this.PageSize++;
			}
			else
			{
				// Since newItem stays true, an existing appointment still saves a result and
				// counts as an export success.
				itemResult.Code = 201;
				itemResult.Reason = "Appointment exists";
			}

			if (newItem)
			{
				itemResult.Save(true);
				userStatistics.AppointmentExportSuccess++;
			}
		}
		catch (Exception e)
		{
			// Any exception is recorded as a 500 result and a failure, and it is not rethrown, so
			// ExportFolderItems goes on with the next item.
			userStatistics.AppointmentExportFailure++;

			itemResult.Code = 500;
			itemResult.Reason = e.Message;
			itemResult.Save(true);
			log.Warn($"EWS: Failed to migrate appointment item - {itemId}, error: {e.Message}");
		}
	}

	#endregion Private Methods

	#region AppointmentUtil

	private bool AppointmentExists(string itemId, string userId)
	{
		// The record is built with the same id that a saved appointment message would use, and
		// Exists checks the store for that id.
		var message = new InternalAppointment(this._configuration, userId) { Id = itemId };
		return message.Exists();
	}

	#endregion AppointmentUtil
}
