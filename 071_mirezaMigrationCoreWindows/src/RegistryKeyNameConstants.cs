namespace mireza.Migration.Core.Windows
{
    /// <summary>
    /// Registry value names and key paths that RegistryHelper reads and writes: the tool's own
    /// flags (under SOFTWARE\CloudMigrationAssessment) and the Windows settings it checks.
    /// </summary>
    public static class RegistryKeyNameConstants
    {
        public const string AutoCheckUpdates = "AutoDownloadCheck";
        public const string Show64VersionFlag = "Show64bitOff";
        public const string WordWrapFlag = "WordWrap";

        /// <summary>Start value of the WebClient service (1 = started with the system).</summary>
        public const string WeSvcStart = "Start";

        public const string WindowsUpdatePath = @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate\AU";
        public const string NoAutoUpdate = "NoAutoUpdate";

        /// <summary>Internet zone 0 (the computer) and its scripting setting.</summary>
        public const string JavaActiveSecurityPath = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\0";
        public const string JavaActiveOne = "1405";

        /// <summary>Internet Explorer Enhanced Security Configuration components (administrators, users).</summary>
        public const string RegPath = @"SOFTWARE\Microsoft\Active Setup\Installed Components\";
        public const string IntActiveSecurityRegkeyAdmin = "{A509B1A7-37EF-4b3f-8CFC-4F3A74704073}";
        public const string IntActiveSecurityRegkeyUser = "{A509B1A8-37EF-4b3f-8CFC-4F3A74704073}";
        public const string RegSubPath = "";
        public const string RegDWord = "IsInstalled";

        /// <summary>Sysprep state of this Windows installation.</summary>
        public const string GeneralizationPath = @"SYSTEM\Setup\Status\SysprepStatus";
        public const string GeneralizationState = "GeneralizationState";
    }
}
