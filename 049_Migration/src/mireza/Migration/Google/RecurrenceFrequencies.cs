namespace mireza.Migration.Google
{
    /// <summary>
    /// Starts of the recurrence lines (RFC 5545) of a Google Calendar event.
    /// </summary>
    public static class RecurrenceFrequencies
    {
        /// <summary>The rule line that carries FREQ=...</summary>
        public const string Frequency = "RRULE";
        public const string RDate = "RDATE";
        public const string ExDate = "EXDATE";
    }
}
