/*
 * Exports team plans for the group identified by a Guid.
 */
using System;

namespace mireza.Migration.SharePoint.O365Group.Interfaces
{
    public interface ITeamPlannerExporter
    {
        void ExportTeamPlans(Guid groupId);
    }
}
