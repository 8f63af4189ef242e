namespace mireza.Migration.Google
{
    /// <summary>
    /// Defaults of the Google calendar import settings.
    /// </summary>
    public static class GoogleCalendarMigrationConstants
    {
        /// <summary>
        /// Time zone of imported appointments when none can be read from the source.
        /// </summary>
        public const string DefaultTimezoneDefault = "Europe/London";
    }
}
