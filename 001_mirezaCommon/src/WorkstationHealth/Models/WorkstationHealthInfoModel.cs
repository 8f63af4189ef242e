/*
 * Gathers one workstation's hardware, OS, time zone, drives and installed applications into a
 * single object, tagged with a project, machine name and user email.
 */
using System;
using System.Collections.Generic;

namespace mireza.Common.WorkstationHealth.Models {
  public class WorkstationHealthInfoModel {
    /// <summary>
    /// Leaves every property at its default value, so the object can be filled in through its
    /// setters.
    /// </summary>
    public WorkstationHealthInfoModel() {

    }
    /// <summary>
    /// Sets only the hardware, OS, time zone, memory, drive and application parts. ProjectId,
    /// UniqueMachineName and UserEmail keep their defaults until they are assigned separately.
    /// </summary>
    public WorkstationHealthInfoModel(CpuInfoModel cpu, GpuInfoModel gpu, OsInfoModel os, TimeZoneInfoModel timeZone,
      ComputerSystemInfoModel computerSystem, PhysicalMemoryInfoModel physicalMemory, List<InstalledAppInfoModel> apps,
      List<LogicalDriveInfoModel> drives) {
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
    public string UniqueMachineName { get;set; }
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
}
