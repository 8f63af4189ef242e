/*
 * Exports channel tabs for the team identified by a Guid.
 */
using System;

namespace mireza.Migration.SharePoint.O365Group.Interfaces
{
    public interface ITeamChannelTabExporter
    {
        void ExportTeamChannelTabs(Guid teamId);
    }
}
