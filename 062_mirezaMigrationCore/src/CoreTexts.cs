namespace mireza.Migration.Core
{
    /// <summary>Log texts of the drive locks.</summary>
    public static class SolutionTexts
    {
        /// <summary>{0} the id of the locked item.</summary>
        public const string SYS_LOCK_RELEASING = "Releasing the drive lock of '{0}'.";
        /// <summary>{0} the metadata id of the item whose lock failed.</summary>
        public const string SYS_LOCK_ERROR = "The drive lock of '{0}' could not be taken or released.";
    }

    /// <summary>Names of the process-wide mutexes of the engine.</summary>
    public static class MutexInstance
    {
        /// <summary>Serialises reading a user's failed items file.</summary>
        public const string ReadFailItem = "mireza.Migration.ReadFailItem";
    }

    /// <summary>Fixed values of test migrations.</summary>
    public static class CmtConstants
    {
        /// <summary>Suffix of the domains that test migrations run against.</summary>
        public const string TEST_MIGRATION_DOMAIN_SUFFIX = ".test";
    }

    /// <summary>Status texts of migrated items.</summary>
    public static class MigrationProcessStatus
    {
        public const string AlreadyMigrated = "Already Migrated";
    }

    /// <summary>Messages of the engine's own exceptions.</summary>
    public static class CoreExceptionMessages
    {
        public const string CancelOperationException = "The operation was cancelled by the user.";
    }

    /// <summary>Keys of the additional data of a Teams chat message sent to Microsoft Graph.</summary>
    public static class ChatMessageAdditionalValues
    {
        /// <summary>The original time of the message (kept when a message is imported).</summary>
        public const string MessageCreatedDateTime = "createdDateTime";
    }
}
