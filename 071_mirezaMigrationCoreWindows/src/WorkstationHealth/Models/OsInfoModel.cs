/*
 * Operating system readings tagged with the WMI class Win32_OperatingSystem: caption,
 * architecture, language and version. Each is a string marked SystemInfoProperty.
 */
namespace mireza.Migration.Core.Windows.WorkstationHealth.Models;

using mireza.Migration.Core.Windows.WorkstationHealth.Attributes;

[WmiClass("Win32_OperatingSystem")]
public class OsInfoModel : WmiInfoModel
{
    public override string Title => "OS environment";

    [SystemInfoProperty]
    public string Caption { get; set; }

    [SystemInfoProperty]
    public string OSArchitecture { get; set; }

    [SystemInfoProperty]
    public string OSLanguage { get; set; }

    [SystemInfoProperty]
    public string Version { get; set; }
}
