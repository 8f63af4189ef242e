namespace PoweredBy.ToolsService
{
    /// <summary>
    /// Keys of the notifications the tools service and its clean-up send; NotificationMessage.Create
    /// takes the key and the client looks the text up in its bundle.
    /// </summary>
    internal static class LocalizableMessages
    {
        public const string CleanupArchiveFailed = nameof(CleanupArchiveFailed);
        public const string ProjectIdCleanupArchiveFailed = nameof(ProjectIdCleanupArchiveFailed);
        public const string ProjectIdCleanupArchiveLocked = nameof(ProjectIdCleanupArchiveLocked);
        public const string DomainIdCleanupArchiveFailed = nameof(DomainIdCleanupArchiveFailed);
        public const string ArchiveRemoveFailed = nameof(ArchiveRemoveFailed);
        public const string ArchiveRemoveFailedMessage = nameof(ArchiveRemoveFailedMessage);
        public const string ArchiveRemoved = nameof(ArchiveRemoved);
        public const string ArchiveRemovedMessage = nameof(ArchiveRemovedMessage);
        public const string ConfigBatchRemoveFailed = nameof(ConfigBatchRemoveFailed);
        public const string ConfigBatchRemoveFailedMessage = nameof(ConfigBatchRemoveFailedMessage);
    }

    /// <summary>Notification keys of the migration-items import.</summary>
    internal static class NotificationMessageConstants
    {
        public const string ImportSubject = nameof(ImportSubject);
        public const string ImportFinished = nameof(ImportFinished);
        public const string ImportMappingFromLegacyDataFinished = nameof(ImportMappingFromLegacyDataFinished);
    }

    /// <summary>Status message returned to the caller when a tool call fails.</summary>
    internal static class ConstMessages
    {
        public const string InternalServerErrorString = "Internal server error";
    }

    /// <summary>Outputs returned in place of a PowerShell script's output when it cannot run.</summary>
    internal static class ConstStrings
    {
        public const string ServerNotAvailableString = "The server is not available.";
        public const string ErrorMessageScriptOutputNotSupported = "The script's output type is not supported.";
        public const string PowerShellExecutorNotInitialized = "The PowerShell executor is not initialized.";
    }

    /// <summary>Logger names of the tools service.</summary>
    internal static class LoggerName
    {
        public const string Default = "DataCleanup";
    }
}
