/*
 * Drives calendar import for one user: it first saves the user's main calendar record, then walks
 * the calendar view of each given database, or the configured view of a resource database. Each
 * accepted document becomes a saved InternalAppointment via AppointmentBuilder. ExportAppointment
 * is the per-document filter that gates, builds, saves and records the outcome, counting successes
 * and failures in the shared UserStatistics.
 */
using System;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using Domino;
using NLog;
using mireza.Migration.Notes;
using DocumentFilter = mireza.Migration.Notes.DocumentFilter;
namespace mireza.Migration.Notes;

internal sealed class CalendarImporter : CalendarImporterBase
{
	private static Logger Logger = LogManager.GetLogger(Constants.LogCalendarImport);

	/// <summary>
	/// Passed to ContinueMigration with each document key; it is created once per importer and so
	/// is shared by every database that importer processes.
	/// </summary>
	private HybridSet<string> AppointId;

	public CalendarImporter(Configuration sys, NotesSession session, UserConfiguration users, UserStatistics stats, IImportMonitor monitorEntry) : base(sys)
	{
		_session = session;
		_user = users;
		_userId = users.ImportName;
		usrStats = stats;
		monitor = monitorEntry;
		AppointId = new HybridSet<string>(true);
	}
	/// <summary>
	/// Saves the main calendar under the id made of userId, Constants.IdSeperator and ImportDomain
	/// before any appointment is imported; both import entry points call this first.
	/// </summary>
	private void InsureUserCalendarExists()
	{
		InternalCalendar internalCalendar = new InternalCalendar(_configuration, _userId);
		internalCalendar.UserId = _userId;
		internalCalendar.Id = _userId + Constants.IdSeperator + _configuration.ImportDomain;
		internalCalendar.Name = InternalCalendar.MAIN_CALENDAR;
		internalCalendar.Save();
	}

	public void ImportCalendars(String[] fileList)
	{
		try
		{
			InsureUserCalendarExists();
			// ExportStopException is logged and rethrown so the stop reaches the caller; other
			// exceptions are not caught here.
			DoAction(fileList, ImportMode.MasterCachedInFolder, ProcessDatabase);
		}
		catch (ExportStopException inner)
		{
			Logger.Warn(inner, "Failure during Import");
			throw;
		}
	}

	private void ProcessDatabase(NotesDatabase dBase, String name)
	{
		Logger.Debug("Migrating appointment for file " + dBase.Title);
		Iterate(dBase, Constants.MailCalendarView, new DocumentFilter(ExportAppointment), ImportMode.MasterCachedInFolder, new FieldValueGetter(PrepareAppointment), null);
	}

	public void ImportResourceCalendar(String additionalFile)
	{
		try
		{
			InsureUserCalendarExists();
			DoAction(new[] { additionalFile }, ImportMode.LocalInFolder, ProcessResourceDatabase);
		}
		catch (ExportStopException innerThreadException)
		{
			Logger.Warn(innerThreadException, "Failure during resource Import");
			throw;
		}
	}

	private void ProcessResourceDatabase(NotesDatabase dBase, string name)
	{
		Logger.Debug("Migrating resource appointments for file " + dBase.Title);
		Iterate(dBase, _configuration.NotesResourceCalendarView, new DocumentFilter(ExportAppointment), ImportMode.LocalInFolder,
			new FieldValueGetter(PrepareResourceAppointment), null);
	}

	private InternalAppointment PrepareAppointment(NotesDocument note, String uniqueId)
	{
		return AppointmentBuilder.CreateAppointment(_configuration, _session, note, usrStats, uniqueId, _userId);
	}

	private InternalAppointment PrepareResourceAppointment(NotesDocument note, String uniqueId)
	{
		return AppointmentBuilder.CreateResourceAppointment(_configuration, _session, note, usrStats, uniqueId, _user);
	}

	/// <summary>
	/// Returns true only when a new appointment was built and saved. Keys rejected by
	/// ContinueMigration, keys whose appointment already exists (given code 201, but the result is
	/// not saved), and builders returning null all yield false without changing counters. With a
	/// null process the mailbox builder is used.
	/// </summary>
	public bool ExportAppointment(NotesDatabase db, NotesDocument note, string name, FieldValueGetter process)
	{
		String uniqueId = AppointmentBuilder.BuildDocumentKey(note, _userId);

		Logger.Debug("Found Cal Entry:" + uniqueId);

		if (!ItemExporterBase.ContinueMigration(_configuration, uniqueId, AppointId, MessageType.Appointment, usrStats, _userId))
			return false;


		ItemResultExport result = ItemExporterBase.GetItemResultExport(_configuration, uniqueId, _userId, MessageType.Appointment);
		bool migrate = false;
		try
		{
			if (!DoesMigrationExist(uniqueId, _userId))
			{
				InternalAppointment appointment =
					(process == null ? AppointmentBuilder.CreateAppointment(_configuration, _session, note, usrStats, uniqueId, _userId) : (InternalAppointment)process(note, uniqueId));

				if (appointment != null)
				{
					result.Details = string.Format("Appointment {0})", appointment.Title);

					appointment.Save();
					exportedCount++;
					migrate = true;
				}
				else
				{
					Logger.Debug("Found appointment to migrate to null! appointmentid:=" + uniqueId);
				}
			}
			else
			{
				result.Code = 201;
				result.Reason = Constants.DefaultAlreadyExistsIdReason;
			}

			if (migrate)
			{
				result.Save(true);
				usrStats.AppointmentExportSuccess += 1;
			}

			return migrate;
		}
		catch (ImportThreadException)
		{
			throw;
		}
		catch (Exception exp)
		{
			// Any exception other than ImportThreadException ends here: it counts as an export
			// failure, is recorded with SaveItemError, and the method returns false.
			usrStats.AppointmentExportFailure += 1;
			ItemExporterBase.SaveItemError(result, _userId, uniqueId, MessageType.Appointment, exp);
		}

		return false;
	}

	/// <summary>
	/// Existence is checked by the per-user key alone, through a new InternalAppointment used only
	/// for its Exists call.
	/// </summary>
	private bool DoesMigrationExist(String importId, String userId)
	{
		var appointment = new InternalAppointment(_configuration, userId);
		appointment.Id = importId;
		return appointment.Exists();
	}
}
