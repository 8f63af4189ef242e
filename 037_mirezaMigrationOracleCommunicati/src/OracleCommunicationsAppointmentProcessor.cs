/*
 * Turns one downloaded iCalendar text into a saved appointment and records the outcome, and also
 * records results for calendars handled by the calendar exporter. ProcessAppointment builds an
 * InternalAppointment keyed by the download URL, lets ICalParser fill it from the text, saves it
 * and writes a success result. On any exception in those steps it writes a failure result and logs
 * it instead of rethrowing. SaveCalendarResult and SaveCalendarError are called by the exporter
 * after or instead of the appointment calls, and every method uses the configuration, user
 * configuration and statistics given to the constructor.
 */
namespace mireza.Migration.Oracle.Communications
{
    using System;

    using mireza.Common;
    using mireza.Migration.Core;

    using NLog;

    public class OracleCommunicationsAppointmentProcessor : IOracleCommunicationsAppointmentProcessor
    {
        private static readonly NLog.Logger _logger = LogManager.GetLogger("MireZa.OracleCommunicationsApptProc");

        private UserConfiguration _userConfiguration;

        private IUserStatistics _userStatistics;

        private Configuration _configuration;

        public OracleCommunicationsAppointmentProcessor(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));

            this._configuration = configuration;
            this._userStatistics = userStatistics;
            this._userConfiguration = userConfiguration;
        }

        public void ProcessAppointment(string downloadUrl, string calendarName, string icsText)
        {
            // The download URL serves as both Id and MessageId, so the source URL identifies the
            // item, and the calendar name links it to the calendar the caller built.
            var calendarItem = new InternalAppointment(this._configuration, this._userConfiguration?.ImportName)
                                   {
                                       Id = downloadUrl, MessageId = downloadUrl, CalendarName = calendarName
                                   };

            try
            {
                var comparer = new ICalParser(this._configuration, this._userConfiguration, calendarItem, calendarItem.Id);
                comparer.ParseICalEvent(icsText);

                // Parsing runs with the item and can change its Id, so the check comes after
                // parsing; a null Id is raised as an exception so that the failure branch records
                // it.
                if (calendarItem.Id == null)
                {
                    throw new OracleCommunicationExporterException("Calendar ID is null for ics file: " + icsText);
                }

                calendarItem.Save();

                ItemResult.SaveCalendarExportResult(
                    this._configuration,
                    this._userStatistics,
                    calendarItem.Id,
                    this._userConfiguration.ImportName,
                    "Successfully exported appointment: " + calendarItem.Title,
                    null,
                    ItemResult.RESULT_SUCCESS);
            }
            catch (Exception ex)
            {
                // Parse errors, the null Id case and save errors all end here and are recorded as
                // failures; nothing is rethrown, so the caller goes on with its next appointment.
                ItemResult.SaveCalendarExportResult(
                    this._configuration,
                    this._userStatistics,
                    calendarItem?.Id,
                    this._userConfiguration.ImportName,
                    "Failed to export appointment: " + calendarItem?.Title,
                    ex,
                    ItemResult.RESULT_FAILURE);

                _logger.Error(ex, $"Failed to export Oracle Communications appointment.");
            }
        }

        public void SaveCalendarResult(InternalCalendar calendar, bool recordSuccessCount = true)
        {
            calendar.Save();

            // Callers pass false when the calendar itself should not count toward
            // AppointmentExportSuccess; the calendar is saved either way.
            if (recordSuccessCount)
            {
                this._userStatistics.AppointmentExportSuccess++;
            }
        }

        public void SaveCalendarError(InternalCalendar calendar, Exception ex = null)
        {
            // calendar may be null, in which case the result has a null Id and the message ends
            // with an empty name.
            ItemResult.SaveCalendarExportResult(
                this._configuration,
                this._userStatistics,
                calendar?.Id,
                this._userConfiguration.ImportName,
                "Failed to export calendar: " + calendar?.Name,
                ex,
                ItemResult.RESULT_FAILURE);
        }
    }
}
