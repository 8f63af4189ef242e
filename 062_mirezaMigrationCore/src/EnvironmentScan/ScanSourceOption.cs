using System.ComponentModel;

namespace mireza.Migration.Core.EnvironmentScan
{
    /// <summary>
    /// Both is 0, so an options object left unset scans mail and files.
    /// </summary>
    public enum ScanSourceOption
    {
        [Description("All")]
        Both = 0,
        [Description("Email")]
        Email = 1,
        [Description("File")]
        File = 2
    }
}
