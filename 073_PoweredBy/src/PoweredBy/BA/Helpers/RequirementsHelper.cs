using mireza.Common;
using mireza.Migration.Core.Windows;
using System.Diagnostics.CodeAnalysis;


namespace PoweredBy.BA.Helpers;

/// <summary>
/// Helper class used for installation requirements check.
/// </summary>
public class RequirementsHelper
{
    /// <summary>
    /// Gets the system information.
    /// </summary>
    /// <returns>The system information.</returns>
    public static SystemInfoModel GetSystemInfo()
    {
        // Measured values must be in the same units as the required values later passed to
        // CheckSystemRequirements.
        var systemInfoHelper = new SystemInfoHelper();

        var systemInfo = new SystemInfo
        {
            CPU = systemInfoHelper.GetCpu(),
            NumberOfCores = systemInfoHelper.GetNumberOfCores(),
            Memory = systemInfoHelper.GetMemory(),
            FreeSpace = systemInfoHelper.GetFreeSpace()
        };

        return new SystemInfoModel(systemInfo);
    }

    /// <summary>
    /// Checks whether CPU, number of cores, total physical memory and free space of the system are enough
    /// compared with corresponding system required values.
    /// </summary>
    /// <param name="systemInfo">The system info model.</param>
    /// <param name="requiredInfo">The system required info.</param>
    /// <returns>A flag indicating whether the system satisfies required info.</returns>
    public static bool CheckSystemRequirements(SystemInfoModel systemInfo, SystemInfo requiredInfo)
        => systemInfo.CPU.CheckIfSystemRequiredValueEnough(requiredInfo.CPU, useCofficient: true) &
            systemInfo.NumberOfCores.CheckIfSystemRequiredValueEnough(requiredInfo.NumberOfCores, useCofficient: false) &
            systemInfo.Memory.CheckIfSystemRequiredValueEnough(requiredInfo.Memory) &
            systemInfo.FreeSpace.CheckIfSystemRequiredValueEnough(requiredInfo.FreeSpace);
}
