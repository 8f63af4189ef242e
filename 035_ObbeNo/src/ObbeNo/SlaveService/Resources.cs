namespace PoweredBy.SlaveService
{
    /// <summary>
    /// Log texts of the secondary migration service (NLog message templates; {0}, {1} ... are the
    /// arguments the calls pass).
    /// </summary>
    internal static class Resources
    {
        public const string TryingRemoveWorker = "Trying to remove the worker of migration {0}";
        public const string WorkerRemoved = "Worker of migration {0} removed";
        public const string MigrationCounterIncrement = "Migrations in progress increased to {0}";
        public const string MigrationCounterDecrement = "Migrations in progress decreased to {0}";
        public const string ExceptionDisposingMigration = "Error while disposing the migration";
        public const string ServiceIsWaitingForRestartNotInitializeItemMigration = "The service is waiting for a restart: the item migration is not started";
        public const string ServiceIsWaitingForRestartNotRestartItemMigration = "The service is waiting for a restart: the item migration is not restarted";
        public const string ItemStartedMigration = "Item {0} started its migration";
        public const string ItemStoppedMigration = "Item {0} stopped its migration ({1})";
        public const string ItemRestartedMigration = "Item {0} restarted its migration";
        public const string ProcessWorkerPerformItemStartException = "The process worker {0} could not start the item";
        public const string PerformItemStartException = "Error while starting the item migration";
        public const string ExceptionDisposingMigrationItem = "Error while disposing the migration item";
        public const string ExceptionRestartingItemMigration = "Error while restarting the item migration";
        public const string BecauseMigLogLimitStopProcessFilesStep = "The migration log limit is reached: file processing stops for {0} ms";
        public const string SynchronizingError = "Error while synchronizing";
        public const string FailedToStopBySizeFilesFromStorage = "Failed to stop by the size of the files in storage";
        public const string RunningMigrationLoadData = "Loading the migration data";
        public const string FailedLoadMigrationDataFromDatabase = "Failed to load the migration data from the database";
        public const string MigrationDataSuccessfullyLoaded = "Migration data loaded";
        public const string CreatingApplicationConfigurationData = "Creating the application configuration data";
        public const string ApplicationConfigurationDataCreated = "Application configuration data created";
        public const string ClearingMigrationStats = "Clearing the migration statistics";
        public const string ArchivingTraceOnServer = "Archiving the trace on the server";
        public const string ProcessingLogLevels = "Processing the log levels";
        /// <summary>Logger name patterns of the .NET network tracing sources.</summary>
        public const string SystemNetHttp = "System.Net.Http";
        public const string SystemNetSocketsSocket = "System.Net.Sockets.Socket";
        public const string PublishingUserStateChanged = "Publishing the user's state change";
        public const string PreparingConfiguration = "Preparing the configuration";
        public const string PendingOperationCount = "Migrations in progress: {0}, items in progress: {1}, pending operation: {2}";
        public const string ExceptionGetPendingOperation = "Error while reading the pending operation";
        public const string KillMigrationProcessItem = "Killing the migration process of item {0}";
        public const string ExceptionKilledMigrationItemProcess = "Error while killing the migration process of the item";
        public const string RemoveLogDescriptionAndReturnMigrationStartDate = "Removing the log description and returning the migration start date";
        public const string UnableToRemoveWatcherSettingsToDispatchFiles = "Unable to remove the watcher settings to dispatch the files of configuration {0}";
        public const string RemoveLogDescriptionCacheFilesAndReturnMigrationStartTime = "Removed the log description of configuration {0}: {1}";
        public const string FindingApiLogFiles = "Finding API log files matching {0} in {1}";
        public const string FilesNotFound = "No files found matching {0}";
        public const string PreparingToSendFilesMatchedSearchCriteria = "Preparing to send the files matching the search: {0}";
        public const string FinishedSettingApiLogFilesForDispatch = "API log files set for dispatch";
        public const string ExceptionToSendFiles = "Error while sending the files";
        public const string UploadingFilesToCloudStorage = "Uploading the files to cloud storage";
        public const string ExceptionWaitLogMigrationToFinish = "Error while waiting for the log migration to finish";
    }
}
