using Independentsoft.Exchange;
using Core = mireza.Migration.Core;

namespace mireza.Migration.ExchangeWS.EnvironmentScan.MailScan
{
    /// <summary>
    /// Methods extending Configuration to obtain scan terms and filters
    /// </summary>
    public static class ConfigurationExtensions
    {
        /// <summary>
        /// Provides filtering capabilities for getting information about only emails (based on the <see cref="Core.Configuration.EmailFromDate"/> and <see cref="Core.Configuration.EmailToDate"/> properties). 
        /// </summary>
        /// <param name="configuration">Configuration</param>
        /// <returns>Date range filter specific for Mail items</returns>
        public static Restriction ToEmailRestriction(this Core.Configuration configuration)
        {
            // Both bounds are inclusive, so a mail sent exactly at EmailFromDate or EmailToDate is
            // included.
            var fromRestriction = new IsGreaterThanOrEqualTo(MessagePropertyPath.SentTime, configuration.EmailFromDate);
            var toRestriction = new IsLessThanOrEqualTo(MessagePropertyPath.SentTime, configuration.EmailToDate);

            return new And(fromRestriction, toRestriction);
        }

        /// <summary>
        /// Provides filtering capabilities for getting information about only Calendar (based on the <see cref="Core.Configuration.AppointmentsFromDate"/> and <see cref="Core.Configuration.AppointmentsToDate"/> properties). 
        /// </summary>
        /// <param name="configuration">Configuration</param>
        /// <returns>Date range filter specific for Appointment items</returns>
        public static Restriction ToCalendarRestriction(this Core.Configuration configuration)
        {
            // The start is checked against the from date and the end against the to date. With a
            // range of 1 to 31 March, an appointment from 30 March to 2 April is therefore
            // excluded because its end is past the to date.
            var fromRestriction = new IsGreaterThanOrEqualTo(AppointmentPropertyPath.StartTime, configuration.AppointmentsFromDate);
            var toRestriction = new IsLessThanOrEqualTo(AppointmentPropertyPath.EndTime, configuration.AppointmentsToDate);

            return new And(fromRestriction, toRestriction);
        }

        /// <summary>
        /// Provides filtering capabilities for getting information about only Tasks (based on the <see cref="Core.Configuration.AppointmentsFromDate"/> and <see cref="Core.Configuration.AppointmentsToDate"/> properties). 
        /// </summary>
        /// <param name="configuration">Configuration</param>
        /// <returns>Date range filter specific for Task items</returns>
        public static Restriction ToTaskRestriction(this Core.Configuration configuration)
        {
            // Tasks reuse the appointment date range but filter on item creation time, so a task
            // created in range is included whatever its due date.
            var fromRestriction = new IsGreaterThanOrEqualTo(ItemPropertyPath.CreatedTime, configuration.AppointmentsFromDate);
            var toRestriction = new IsLessThanOrEqualTo(ItemPropertyPath.CreatedTime, configuration.AppointmentsToDate);

            return new And(fromRestriction, toRestriction);
        }
    }
}
