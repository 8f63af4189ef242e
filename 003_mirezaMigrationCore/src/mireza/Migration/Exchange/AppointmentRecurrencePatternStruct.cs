namespace mireza.Migration.Exchange
{
    /// <summary>
    /// Appointment recurrence pattern
    /// </summary>
    /// <remarks>
    /// Copied from Microsft.Exchange.WebServices.Data.AppointmentRecurrencePattern
    /// </remarks>
    public class AppointmentRecurrencePatternStruct
    {
        /// <summary>
        /// Gets or sets recurrence pattern for task or meeting
        /// </summary>
        public RecurrencePatternStruct RecurrencePattern;

        /// <summary>
        /// Gets or sets recurrence pattern reader version2
        /// </summary>
        public uint ReaderVersion2;

        /// <summary>
        /// Gets or sets recurrence pattern writer version2
        /// </summary>
        public uint WriterVersion2;

        /// <summary>
        /// Gets or sets recurrence pattern start time offset
        /// </summary>
        public uint StartTimeOffset;

        /// <summary>
        /// Gets or sets recurrence pattern end time offset
        /// </summary>
        public uint EndTimeOffset;
    }
}
