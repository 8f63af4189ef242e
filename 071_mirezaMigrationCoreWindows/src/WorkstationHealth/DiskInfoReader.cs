using System.Collections.Generic;
using mireza.Migration.Core.Windows.WorkstationHealth.Interface;
using mireza.Migration.Core.Windows.WorkstationHealth.Models;

namespace mireza.Migration.Core.Windows.WorkstationHealth
{
    /// <summary>
    /// Reads the ready fixed drives of the machine: name, free and total space (GB), and whether
    /// the system (Windows) folder is on it.
    /// </summary>
    public class DiskInfoReader : IDiskReader
    {
        private const double BytesPerGigabyte = 1024d * 1024d * 1024d;

        public List<LogicalDriveInfoModel> Read()
        {
            var systemRoot = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)) ?? string.Empty;
            var drives = new List<LogicalDriveInfoModel>();
            foreach (var drive in DriveInfo.GetDrives())
            {
                if (!drive.IsReady || drive.DriveType != System.IO.DriveType.Fixed)
                {
                    continue;
                }

                drives.Add(new LogicalDriveInfoModel
                {
                    Label = drive.Name,
                    TotalFreeSpace = drive.TotalFreeSpace / BytesPerGigabyte,
                    TotalSize = drive.TotalSize / BytesPerGigabyte,
                    IsSystem = systemRoot.Length > 0 && string.Equals(drive.RootDirectory.FullName, systemRoot, StringComparison.OrdinalIgnoreCase)
                });
            }

            return drives;
        }
    }
}
