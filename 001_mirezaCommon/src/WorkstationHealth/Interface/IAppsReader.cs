using mireza.Common.WorkstationHealth.Models;
using System.Collections.Generic;

namespace mireza.Common.WorkstationHealth.Interface
{
    /// <summary>
    /// The parameterless Read inherited from ISystemInfoReader returns every application, with no
    /// tag filter.
    /// </summary>
    public interface IAppsReader : ISystemInfoReader<List<InstalledAppInfoModel>>
    {
        /// <summary>
        /// Returns only applications that are tagged in tags
        /// </summary>
        List<InstalledAppInfoModel> Read(List<string> appTags);
    }
}
