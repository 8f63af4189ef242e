namespace PoweredBy.Web.Helpers
{
    /// <summary>
    /// The texts that FlamingoWebActivityTracker sends with the activities it tracks ({0} takes
    /// the step number, the activity type or the error message).
    /// </summary>
    public static class FlamingoResources
    {
        public static class CommonMessages
        {
            public static string flamingo_migration_setup_done_with_number => "Migration setup step {0} done";
            public static string flamingo_activity_type_is_not_supported => "Activity type {0} is not supported";
            public static string flamingo_migration_done_successfully => "Migration done successfully";
            public static string flamingo_migration_done_with_error => "Migration done with error: {0}";
        }
    }
}
