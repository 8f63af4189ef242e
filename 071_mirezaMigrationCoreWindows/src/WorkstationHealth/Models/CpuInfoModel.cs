/*
 * Processor readings tagged with the WMI class win32_processor: name, current and maximum clock
 * speed, and core and logical processor counts. All are strings marked SystemInfoProperty.
 */
namespace mireza.Migration.Core.Windows.WorkstationHealth.Models;

using mireza.Migration.Core.Windows.WorkstationHealth.Attributes;

[WmiClass("win32_processor")]
public class CpuInfoModel : WmiInfoModel
{
    public override string Title => "CPU";

    [SystemInfoProperty]
    public string Name { get; set; }

    [SystemInfoProperty]
    public string CurrentClockSpeed { get; set; }

    [SystemInfoProperty]
    public string MaxClockSpeed { get; set; }

    [SystemInfoProperty]
    public string NumberOfCores { get; set; }

    [SystemInfoProperty]
    public string NumberOfLogicalProcessors { get; set; }
}
