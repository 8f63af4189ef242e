namespace mireza.Migration.Core
{
    /// <summary>
    /// Recurrence pattern structure for appointment object. This structure needed in order to persist the appointment object 
    /// using MAPI interface, but this doesn't share the complete MSG file schema, MSG file cannot be generated using this
    /// </summary>
    public class AppointmentRecurrencePatternStruct
    {
        /// <summary>
        /// Recurrence pattern structure for the appointment object.
        /// </summary>
        public RecurrencePatternStruct RecurrencePattern;
        /// <summary>
        /// This member governs the version of the RecurrencePattern structure.
        /// </summary>
        public uint ReaderVersion2;
        /// <summary>
        /// This member governs the version of the RecurrencePattern structure.
        /// </summary>
        public uint WriterVersion2;
        /// <summary>
        /// Start time offset from the RecurrencePattern structure.This value SHOULD be ignored by the recipient.
        /// </summary>
        public uint StartTimeOffset;
        /// <summary>
        /// End time offset from the RecurrencePattern structure.This value SHOULD be ignored by the recipient.
        /// </summary>
        public uint EndTimeOffset;
    }
}
