/*
 * Contract for reading installed application info, adding an overload that takes a list of tag
 * strings alongside the parameterless read.
 */
using System.Collections.Generic;
using mireza.Migration.Core.Windows.WorkstationHealth.Models;

namespace mireza.Migration.Core.Windows.WorkstationHealth.Interface
{
    public interface IAppsReader:ISystemInfoReader<List<InstalledAppInfoModel>>
    {
        List<InstalledAppInfoModel> Read(List<string> appTags);
    }
}
