namespace PoweredBy.ResultsProvider.Resources
{
    /// <summary>
    /// Error and log texts of the results and log providers.
    /// </summary>
    public static class ErrorMessages
    {
        public static string ConfigurationNameInLogTypeIsRequiredErrorMessage => "A configuration name is required for this log type.";

        public static string LocationManagerIsRequiredErrorMessage => "locationManager";

        public static string ConfigurationRepositoryIsRequiredErrorMessage => "configurationRepository";

        public static string MigrationProcessInternalRepositoryIsRequiredErrorMessage => "migrationProcessInternalRepository";

        public static string LogFilesCanNotBeFoundToGenerateLogFile => "No log files were found to build the requested log file.";
    }
}
