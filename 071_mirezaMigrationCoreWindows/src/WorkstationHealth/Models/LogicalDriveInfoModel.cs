/*
 * Plain data for one logical drive: label, free and total space as doubles, and a system flag.
 */
namespace mireza.Migration.Core.Windows.WorkstationHealth.Models;


public class LogicalDriveInfoModel
{
    public string Label { get; set; }
    public double TotalFreeSpace { get; set; }
    public double TotalSize { get; set; }

    public bool IsSystem { get; set; }
}
