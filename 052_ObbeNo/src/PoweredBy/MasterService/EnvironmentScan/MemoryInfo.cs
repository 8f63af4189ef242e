using System;
using System.IO;
using System.Linq;

namespace PoweredBy.MasterService.EnvironmentScan
{
    /// <summary>
    /// The physical memory still available on this machine, which decides whether another scan
    /// process may start.
    /// </summary>
    public static class MemoryInfo
    {
        private const string ProcMemInfo = "/proc/meminfo";

        /// <summary>
        /// Available RAM in bytes: MemAvailable of /proc/meminfo where the system has it (Linux),
        /// otherwise the available physical memory Windows reports.
        /// </summary>
        public static ulong GetAvailableRAM()
        {
            if (File.Exists(ProcMemInfo))
            {
                var line = File.ReadLines(ProcMemInfo).FirstOrDefault(l => l.StartsWith("MemAvailable:", StringComparison.Ordinal));
                if (line != null)
                {
                    var kiloBytes = line.Substring("MemAvailable:".Length).Trim().Split(' ')[0];
                    return ulong.Parse(kiloBytes) * 1024UL;
                }
            }

            return new Microsoft.VisualBasic.Devices.ComputerInfo().AvailablePhysicalMemory;
        }
    }
}
