namespace mireza.Migration.Core
{
    /// <summary>
    /// Fixed texts of the drive locks: logger names, lock and metadata key formats and the
    /// characters that lock titles are made of.
    /// </summary>
    internal static class InfoTexts
    {
        public const string CLASS_DRIVE_LOCK = "DriveLock";
        public const string CLASS_DRIVE_LOCK_MANAGER = "DriveLockManager";

        /// <summary>Metadata key of the lock id that a locked item carries.</summary>
        public const string DISPLAY_SAL_SSC_ORIGINID = "OriginId";

        /// <summary>Metadata key of the user that holds the lock.</summary>
        public const string SERVICE_FIELD_MIGRATING_USER = "MigratingUser";

        /// <summary>Mutex name of a lock; {0} is the SHA1 of the lock title.</summary>
        public const string SYS_LOCK_MUTEX = "Global\\DriveLock_{0}";
        public const string SYS_LOCK_RESERVING = "Reserving lock {0}";
        public const string SYS_LOCK_ACQUIRED = "Lock {0} acquired";

        /// <summary>Lock title of an item; {0} is the cleaned-up origin location.</summary>
        public const string SYS_SAL_TITLE_PREFIX = "lock_{0}";

        /// <summary>Stands for an apostrophe in a lock title.</summary>
        public const string FIX_SAL_DDRSCOR_STRING = "__";

        public const char SYS_SAL_DASH_CHAR = '-';
        public const char SYS_SAL_PLUS_CHAR = '+';
        public const char SYS_SAL_COMMA_CHAR = ',';
        public const char SYS_SAL_SEMICOLON_CHAR = ';';
        public const char SYS_SAL_PERIOD_CHAR = '.';
        public const char SYS_SAL_UDRSCOR_CHAR = '_';
        public const char SYS_SAL_CIRCUMFLEX_ACCENT_CHAR = '^';
        public const char SYS_SAL_APOSTROPHE_CHAR = '\'';
        public const char SYS_SAL_LEFT_CURLY_BRACKET_CHAR = '{';
        public const char SYS_SAL_RIGHT_CURLY_BRACKET_CHAR = '}';
        public const char SYS_SAL_LEFT_SQUARE_BRACKET_CHAR = '[';
        public const char SYS_SAL_RIGHT_SQUARE_BRACKET_CHAR = ']';
    }
}
