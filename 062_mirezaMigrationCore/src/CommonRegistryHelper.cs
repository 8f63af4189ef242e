namespace mireza.Migration.Core
{
    /// <summary>
    /// Where the desktop tools keep their settings in the current user's registry: the tool's key,
    /// its recent-files list, and the value names of the Drive readiness scan (each followed by
    /// the domain it was run for).
    /// </summary>
    public static class CommonRegistryHelper
    {
        public const string RegistrySubKey = @"SOFTWARE\CloudMigrationAssessment";
        public const string RegistryMruSubKey = RegistrySubKey + @"\MRU";

        public const string RegistryReadinessDriveScanTest = "DriveReadinessScanRan_";
        public const string RegistryReadinessDriveScanDate = "DriveReadinessScanDate_";
        public const string RegistryReadinessDriveScanWarnings = "DriveReadinessScanWarnings_";
        public const string RegistryReadinessDriveScanResultsPath = "DriveReadinessScanResultsPath_";
    }
}
