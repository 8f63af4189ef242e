/*
 * Video controller readings tagged with the WMI class Win32_VideoController: caption, adapter
 * compatibility, driver version and adapter RAM. Each is a string marked SystemInfoProperty.
 */
namespace mireza.Migration.Core.Windows.WorkstationHealth.Models;

using mireza.Migration.Core.Windows.WorkstationHealth.Attributes;

[WmiClass("Win32_VideoController")]
public class GpuInfoModel : WmiInfoModel
{
    public override string Title => "GPU";

    [SystemInfoProperty]
    public string Caption { get; set; }

    [SystemInfoProperty]
    public string AdapterCompatibility { get; set; }

    [SystemInfoProperty]
    public string DriverVersion { get; set; }

    [SystemInfoProperty]
    public string AdapterRAM { get; set; }
}
