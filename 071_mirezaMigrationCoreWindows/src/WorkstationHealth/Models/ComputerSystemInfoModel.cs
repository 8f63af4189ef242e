/*
 * Computer-wide readings tagged with the WMI class Win32_ComputerSystem: total physical memory,
 * daylight saving state and processor counts. All are held as strings and marked
 * SystemInfoProperty.
 */
namespace mireza.Migration.Core.Windows.WorkstationHealth.Models;

using mireza.Migration.Core.Windows.WorkstationHealth.Attributes;

[WmiClass("Win32_ComputerSystem")]
public class ComputerSystemInfoModel : WmiInfoModel
{
    public override string Title => "Computer system";

    [SystemInfoProperty]
    public string TotalPhysicalMemory { get; set; }

    [SystemInfoProperty]
    public string DaylightInEffect { get; set; }

    [SystemInfoProperty]
    public string NumberOfProcessors { get; set; }

    [SystemInfoProperty]
    public string NumberOfLogicalProcessors { get; set; }
}
