/*
 * Drives calendar migration for one user: for each mailbox it walks a calendar view and turns
 * every document into a saved appointment. ExportUsers and ExportResources both first save the
 * user's main calendar. They then let InvokeForEachDatabase call a per-database copy method, which
 * hands each view document to ExportAppointment together with a builder for ordinary or resource
 * entries. ExportAppointment skips documents already handled or already present, saves the built
 * appointment and its result record, and counts successes and failures in the shared statistics.
 * The set of added common ids lives as long as the exporter and is passed along for every document
 * and mailbox it processes.
 */
namespace mireza.Migration.Notes;

using Domino;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Notes;
using System;

internal sealed class AppointmentExporter : NotesExporterBase
{
    /// <summary>Reason stored for an appointment that the target already has (as the older 013 importers store it).</summary>
    private const string multipleItemExists = "success already exists";

    private HybridSet<string> addedCommonIds;

    public AppointmentExporter(Configuration configuration, NotesSession pSession, UserConfiguration pUserConfig,
        UserStatistics stats, IImportMonitor monitor) : base(configuration)
    {
        this.Session = pSession;
        this._user = pUserConfig;
        this._userId = pUserConfig.ImportName;
        this.Statistics = stats;
        this.ImportMonitor = monitor;
        this.addedCommonIds = new HybridSet<string>(true);
    }

    private static NLog.Logger logger =
        NLog.LogManager.GetLogger("mireza.Migration.Notes.NotesCalendarMigration");

    private void CreateDefaultCalendar()
    {
        var defaultCal = new InternalCalendar(_configuration, _userId);
        defaultCal.UserId = _userId;
        // The calendar id is the user id, Definitions.IDSEPERATOR and the import domain. Its name
        // matches the calendar name the builders give each appointment.
        defaultCal.Id = _userId + Definitions.IDSEPERATOR + _configuration.ImportDomain;
        defaultCal.Name = InternalCalendar.MAIN_CALENDAR;
        defaultCal.Save();
    }

    /// <summary>
    /// Migrates Notes Appointments
    /// </summary>
    /// <param name="mailboxes">Notes Account to find the appointments</param>
    public void ExportUsers(string[] mailboxes)
    {
        try
        {
            CreateDefaultCalendar();
            InvokeForEachDatabase(mailboxes, ImportScope.Calendar, CopyAppointments);
        }
        catch (NotesExporterException e)
        {
            // Only NotesExporterException is logged here, and it is then rethrown unchanged so the
            // caller still sees the failure.
            logger.Warn(e,
                "Notes Appoitment Migration failed");
            throw;
        }
    }

    private void CopyAppointments(NotesDatabase db, string mailbox)
    {
        logger.Debug("Copying Appointments from {0}", db.Title);

        // Ordinary calendars use the fixed ($Calendar) view, with the BuildAppointment wrapper as
        // the builder.
        ExportViewDocuments(db,
             "($Calendar)",
             this.ExportAppointment,
             ImportScope.Calendar,
             CreateCalendarEntryNoSchedulingObject,
             null);
    }

    public void ExportResources(string resouceMailboxName)
    {
        try
        {
            CreateDefaultCalendar();
            InvokeForEachDatabase(new string[] { resouceMailboxName }, ImportScope.Resource, CopyResourceCalendarAppointments);
        }
        catch (NotesExporterException e)
        {
            logger.Warn(e,
                "Notes Resource Mailbox Migration failed");
            throw;
        }
    }

    private void CopyResourceCalendarAppointments(NotesDatabase db, string mailbox)
    {
        logger.Debug("Copying Resource Appointments from {0}", db.Title);

        // Resource calendars use the configured view name and build entries through
        // BuildResourceAppointment for this exporter's user.
        ExportViewDocuments(db,
            _configuration.NotesResourceCalendarView,
            this.ExportAppointment,
            ImportScope.Resource,
            (doc, CalEntryData) => { return AppointmentBuilder.BuildResourceAppointment(_configuration, Session, doc, Statistics, CalEntryData, _user); },
            null);
    }

    private InternalAppointment CreateCalendarEntryNoSchedulingObject(NotesDocument doc, string CalEntryData)
    {
        return AppointmentBuilder.BuildAppointment(_configuration, Session, doc, Statistics, CalEntryData, _userId);

    }

    /// <summary>
    /// A Callback methode for the NotesExporterBase
    /// </summary>
    /// <param name="db">Accout that contains the the doc to copy</param>
    /// <param name="doc">The Document to copy</param>
    /// <returns>true if doc has been copy, else false</returns>
    public bool ExportAppointment(NotesDatabase db,
        NotesDocument doc,
        string CalEntryData,
        FieldValueGetter createFunction)
    {
        /*
         * Notes allows multiple documents with the same uid to exists
        */
        String id;
        // The per-user key serves as the duplicate check, the result record id and the new
        // appointment's Id.
        id = AppointmentBuilder.BuildItemKey(doc, _userId);

        logger.Debug("Checking {0}", id);
        // When ContinueMigration answers false, the document is skipped without any result record.
        if (!ItemExporterBase.ContinueMigration(_configuration, id, addedCommonIds, MessageType.Appointment, Statistics, _userId))
        {
            return false;
        }


        ItemResultExport itemResult = ItemExporterBase.GetItemResultExport(_configuration, id, _userId, MessageType.Appointment);
        bool success = false;
        try
        {
            // Existence is checked by loading an appointment under the same key. This works
            // because the builder receives that key as the item Id below.
            if (!CheckAppointmentExists(id, _userId))
            {
                InternalAppointment appointment;

                if (createFunction != null)
                {
                    // The key, not the view's entry data, is passed on, so the built appointment's
                    // Id equals the key.
                    appointment = (InternalAppointment)createFunction(doc, id);
                }
                else
                {
                    appointment = AppointmentBuilder.BuildAppointment(_configuration, Session, doc, Statistics, id, _userId);
                }

                // transform
                if (appointment != null)
                {
                    itemResult.Details = String.Format("Creating Appointment '{0}'", appointment.Title);
                    appointment.Save();

                    SavedEmailCount++;
                    success = true;
                }
                else
                {
                    // A null from the builder means the document was filtered out, and it counts
                    // as neither success nor failure.
                    logger.Debug("document type ignored by reader {0}", id);
                }
            }
            else
            {
                // An appointment that is already present is marked with code 201 and the reason
                // above. success stays false, so the record is not saved in this method.
                itemResult.Code = 201;
                itemResult.Reason = multipleItemExists;
            }


            if (success)
            {
                itemResult.Save(true, true);
                Statistics.AppointmentExportSuccess++;
            }

            return success;
        }
        catch (ImportThreadException)
        {
            // ImportThreadException escapes untouched. Every other exception counts as a failure,
            // is recorded against the key, and makes the method return false.
            throw;
        }
        catch (Exception e)
        {
            Statistics.AppointmentExportFailure++;
            ItemExporterBase.SaveItemError(itemResult, id, MessageType.Appointment, e, null);
            return false;
        }
    }

    private bool CheckAppointmentExists(String id, String userId)
    {

        // Builds an appointment with only the user and Id set, just to ask whether it exists.
        InternalAppointment appointment = new InternalAppointment(_configuration, userId);
        appointment.Id = id;

        return appointment.Exists();
    }
}
