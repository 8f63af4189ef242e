/*
 * Gathers a full workstation health snapshot: a WMI reader supplies OS, CPU, GPU, computer system,
 * time zone and memory models, an apps reader lists installed applications, and a disk reader
 * lists drives, all bundled into one model. Readers are either the built-in implementations or
 * ones passed in by the caller.
 */
using System.Collections.Generic;
using mireza.Migration.Core.Windows.WorkstationHealth.Interface;
using mireza.Migration.Core.Windows.WorkstationHealth.Models;

namespace mireza.Migration.Core.Windows.WorkstationHealth
{
    public class WorkstationHealthReader : ISystemInfoReader<WorkstationHealthInfoModel>
    {

        private readonly IDiskReader _diskInfoReader;
        private readonly IWmiReader _wmiReader;
        private readonly IAppsReader _appsReader;
        private List<string> _installedApplicationPatterns;
        
        /// <summary>
        /// Wires up the concrete readers; the pattern list stays null until it is set.
        /// </summary>
        public WorkstationHealthReader()
        {
            _diskInfoReader = new DiskInfoReader();
            _wmiReader = new WmiReader();
            _appsReader = new InstalledAppsReader();
        }

        /// <summary>
        /// Chains to the default constructor so the readers exist before the patterns are stored.
        /// </summary>
        public WorkstationHealthReader(List<string> installedApplicationPatterns):this()
        {
            InstalledApplicationPatterns = installedApplicationPatterns;
        }
        
        /// <summary>
        /// Stores the readers as given; InstalledApplicationPatterns stays null unless assigned
        /// afterwards.
        /// </summary>
        public WorkstationHealthReader(IDiskReader diskInfoReader, IWmiReader wmiReader, IAppsReader appsInfoReader)
        {
            _diskInfoReader = diskInfoReader;
            _wmiReader = wmiReader;
            _appsReader = appsInfoReader;
        }

        public List<string> InstalledApplicationPatterns { get => _installedApplicationPatterns; set => _installedApplicationPatterns = value; }

        /// <summary>
        /// Reads run one after another in this order; with WmiReader a failed read comes back as
        /// default, so the combined model may hold nulls.
        /// </summary>
        public WorkstationHealthInfoModel Read()
        {
            var os = _wmiReader.Read<OsInfoModel>();
            var cpu = _wmiReader.Read<CpuInfoModel>();
            var gpu = _wmiReader.Read<GpuInfoModel>();
            var sys = _wmiReader.Read<ComputerSystemInfoModel>();
            var timezone = _wmiReader.Read<TimeZoneInfoModel>();
            var memory = _wmiReader.Read<PhysicalMemoryInfoModel>();
            // Passes the current pattern list, which may be null, straight to the apps reader.
            var apps = _appsReader.Read(InstalledApplicationPatterns);
            var drives = _diskInfoReader.Read();

            return new WorkstationHealthInfoModel(cpu, gpu, os, timezone, sys, memory, apps, drives);
        }

    }
}
