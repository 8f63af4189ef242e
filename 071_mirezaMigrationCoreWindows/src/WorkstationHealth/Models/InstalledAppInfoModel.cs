/*
 * One installed application as read from an uninstall registry subkey. The marked properties are
 * filled from registry values, while Scope has no mark and is assigned by the reader per source
 * key.
 */
namespace mireza.Migration.Core.Windows.WorkstationHealth.Models;

using mireza.Migration.Core.Windows.WorkstationHealth.Attributes;

public class InstalledAppInfoModel
{
    [SystemInfoProperty]
    public string DisplayName { get; set; }

    [SystemInfoProperty]
    public string DisplayVersion { get; set; }

    [SystemInfoProperty]
    public string InstallDate { get; set; }

    [SystemInfoProperty]
    public string Guid { get; set; }

    [SystemInfoProperty]
    public string Language { get; set; }

    public string Scope { get; set; }
}
