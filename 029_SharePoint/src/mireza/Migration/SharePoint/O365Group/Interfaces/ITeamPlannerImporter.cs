/*
 * Imports team plans from a list of string ids.
 */
using System.Collections.Generic;

namespace mireza.Migration.SharePoint.O365Group.Interfaces
{
    public interface ITeamPlannerImporter
    {
        void ImportTeamPlans(List<string> exportedTeamPlanIds);
    }
}
