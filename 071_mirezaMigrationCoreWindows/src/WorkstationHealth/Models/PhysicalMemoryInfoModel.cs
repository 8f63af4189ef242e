/*
 * RAM readings under the WMI class Win32_PhysicalMemory. Capacity is a string that carries both
 * SystemInfoProperty and SumOfSystemInfoProperties.
 */
namespace mireza.Migration.Core.Windows.WorkstationHealth.Models;

using mireza.Migration.Core.Windows.WorkstationHealth.Attributes;

[WmiClass("Win32_PhysicalMemory")]
public class PhysicalMemoryInfoModel : WmiInfoModel
{
    public override string Title => "RAM";

    [SystemInfoProperty]
    [SumOfSystemInfoProperties]
    public string Capacity { get; set; }
}
