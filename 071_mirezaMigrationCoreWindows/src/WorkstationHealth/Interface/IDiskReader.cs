using System.Collections.Generic;
using mireza.Migration.Core.Windows.WorkstationHealth.Models;

namespace mireza.Migration.Core.Windows.WorkstationHealth.Interface
{
    /// <summary>
    /// Reads the logical drives of the workstation.
    /// </summary>
    public interface IDiskReader : ISystemInfoReader<List<LogicalDriveInfoModel>>
    {
    }
}
