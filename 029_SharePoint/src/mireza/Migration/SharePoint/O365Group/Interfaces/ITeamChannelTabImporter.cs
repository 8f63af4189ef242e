/*
 * Imports channel tabs from a list of string ids.
 */
using System.Collections.Generic;

namespace mireza.Migration.SharePoint.O365Group.Interfaces
{
    public interface ITeamChannelTabImporter
    {
        void ImportTeamChannelTabs(List<string> exportedChannelTabIds);
    }
}
