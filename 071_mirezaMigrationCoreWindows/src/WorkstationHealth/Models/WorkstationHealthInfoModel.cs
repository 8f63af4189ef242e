/*
 * Gathers one workstation's readings in a single object: the WMI-backed models, the installed app
 * list and the logical drives. It also holds a project id, a machine name and a user email.
 */
namespace mireza.Migration.Core.Windows.WorkstationHealth.Models;

using mireza.Migration.Core.Windows.WorkstationHealth.Interface;
using System;
using System.Collections.Generic;

public class WorkstationHealthInfoModel
{
    /// <summary>
    /// Leaves every property unset: references stay null and ProjectId stays Guid.Empty.
    /// </summary>
    public WorkstationHealthInfoModel() { }
  /// <summary>
  /// Takes apps before drives, unlike the order the properties are declared in. ProjectId,
  /// UniqueMachineName and UserEmail are not set here and must be assigned afterwards.
  /// </summary>
  public  WorkstationHealthInfoModel(CpuInfoModel cpu, GpuInfoModel gpu, OsInfoModel os,
        TimeZoneInfoModel timeZone, ComputerSystemInfoModel computerSystem, PhysicalMemoryInfoModel physicalMemory, List<InstalledAppInfoModel> apps, List < LogicalDriveInfoModel > drives)
    {
        Cpu = cpu;
        Gpu = gpu;
        Os = os;
        TimeZone = timeZone;
        ComputerSystem = computerSystem;
        PhysicalMemory = physicalMemory;
        Drives = drives;
        InstalledApps = apps;
    }
    public Guid ProjectId { get; set; }
    public string UniqueMachineName { get; set; }
    public string UserEmail { get; set; }

    public CpuInfoModel Cpu { get; set; }
    public List<LogicalDriveInfoModel> Drives { get; set; }
    public GpuInfoModel Gpu { get; set; }
    public OsInfoModel Os { get; set; }
    public TimeZoneInfoModel TimeZone { get; set; }
    public ComputerSystemInfoModel ComputerSystem { get; set; }
    public PhysicalMemoryInfoModel PhysicalMemory { get; set; }
    public List<InstalledAppInfoModel> InstalledApps { get; set; }
}
