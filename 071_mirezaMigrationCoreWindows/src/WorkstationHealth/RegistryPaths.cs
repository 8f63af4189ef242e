namespace mireza.Migration.Core.Windows.WorkstationHealth
{
    /// <summary>Registry keys that list the installed applications (64-bit and 32-bit views).</summary>
    public static class RegistryPaths
    {
        public const string LOCAL64_UNINSTALL_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        public const string LOCAL32_UNINSTALL_PATH = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
    }
}
