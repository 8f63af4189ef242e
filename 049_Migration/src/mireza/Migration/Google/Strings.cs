namespace mireza.Migration.Google
{
    /// <summary>
    /// Log texts of the user settings migration (UserSettingsMigrator); {0}, {1} take the values the callers pass.
    /// </summary>
    public static class Strings
    {
        public const string DebugProcessSetting = "Processing {0} settings";

        // Drive lock users of the older Drive reader/importer (GoogleDriveBase).
        public const string GetUsersBatchFormat = "Reading domain users: {0} read";
        public const string NoActiveUsersFound = "No active (unsuspended) user found to hold Drive locks";
        public const string RootFolderText = "My Drive";
        public const string DebugAddOutOfOffice = "Adding {0} out of office entries";
        public const string DebugProcessEntry = "Processing entry {0}";
        public const string DebugProcessEntries = "Processing {0} entries of {1}";
        public const string DebugProcessSettingEntry = "Processing entry {0} with {1}";
        public const string DebugProcessSuccess = "Processed";
        public const string DebugDelegateReadFullAccessSkip = "Delegate {0} skipped: inbox permission level {1}";
        public const string ErrorProcessEntry = "Entry failed: {0}";
        public const string ErrorProcessSetting = "{0} settings failed: {1}";
        public const string ImportSuccessAlreadyExists = " (already exists)";
        public const string ImportSuccessAlreadyVerified = " (already verified)";
        public const string ErrorAddingMoreSpecificError = " (see the log for the detailed error)";
        public const string ErrorAddingMoreSpecificErrorEmail = " (the address may not be verified)";
    }
}
