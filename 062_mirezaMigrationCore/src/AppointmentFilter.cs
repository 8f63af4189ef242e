using NLog;
using System;
using System.Linq;

namespace mireza.Migration.Core
{
    public static class AppointmentFilter
    {
        /// <summary>
        /// One logger name is shared by the core helpers, so filtering appointment, token and
        /// cleanup messages together needs only that one name.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetLogger("MigrationCore");

        /// <summary>
        /// Checks if the appointment date is within the specified range.
        /// </summary>
        /// <param name="configuration">The configuration object containing the start and end dates for appointment retrieval.</param>
        /// <param name="id">The ID of the appointment.</param>
        /// <param name="title">The title of the appointment.</param>
        /// <param name="recurrenceRule">The recurrence rule of the appointment.</param>
        /// <param name="startDate">The start date of the appointment.</param>
        /// <returns>True if the appointment date is within the range, false otherwise.</returns>
        public static bool CheckAppointmentDateIsInRange(Configuration configuration, string id, string title, string recurrenceRule, DateTime startDate)
        {
            // Recurring events are let through without any date check, because only the first
            // occurrence's start date is available here and it may fall outside the range even
            // when later occurrences are inside it.
            if (!string.IsNullOrEmpty(recurrenceRule))
            {
                _logger.Warn("Appointment id '{0}', title '{1}' is a recurring event. Its date won't be checked against the range.", id, title);
                return true;
            }

            // Both bounds are inclusive: a start equal to AppointmentsFromDate or
            // AppointmentsToDate counts as in range. The comparison uses plain DateTime values, so
            // the Kind of each value is not reconciled here.
            if (startDate < configuration.AppointmentsFromDate || startDate > configuration.AppointmentsToDate)
            {
                _logger.Warn("Appointment id {0}, title {1} is out of retrieval range (its date is {2} but the range is {3} - {4}), or recurring event",
                    id, title, startDate, configuration.AppointmentsFromDate, configuration.AppointmentsToDate);
                return false;
            }

            _logger.Trace("Appointment id {0}, title {1} is in retrieval range, date is {2} and the range is {3} - {4}",
                id, title, startDate, configuration.AppointmentsFromDate, configuration.AppointmentsToDate);
            return true;
        }

        /// <summary>
        /// This overload only unpacks the item's fields. A null appointment throws before the date
        /// check is reached.
        /// </summary>
        public static bool CheckAppointmentDateIsInRange(Configuration configuration, InternalRepeatingItem appointment)
        {
            return CheckAppointmentDateIsInRange(
                configuration, appointment.Id, appointment.Title, appointment.RecurranceRule, appointment.StartDate);
        }

        public static bool CheckAttachmentExtensionFiltered(Configuration configuration, ItemAttachment attachment)
        {
            return CheckAttachmentExtensionFiltered(configuration, attachment.Id, attachment.FileName);
        }

        /// <summary>
        /// Returns true when the file's extension matches an exclusion entry, ignoring case. Each
        /// entry is run through GetExtension, so "report.PDF" and ".pdf" both match "x.pdf". A file
        /// with no extension gives an empty string and matches any entry that also has no
        /// extension.
        /// </summary>
        public static bool CheckAttachmentExtensionFiltered(Configuration configuration, string id, string fileName)
        {
            var matchesExclusion =
                configuration.ExcludeAppointmentAttachmentExtensions.Any(o =>
                    string.Equals(System.IO.Path.GetExtension(o), System.IO.Path.GetExtension(fileName), StringComparison.OrdinalIgnoreCase));

            if (matchesExclusion)
            {
                _logger.Debug("Attachment '{0}' with name '{1}', excluded because its '{2}'extension matches the excusion list", id, fileName, System.IO.Path.GetExtension(fileName));
            }

            return matchesExclusion;
        }
    }
}
