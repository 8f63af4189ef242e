/*
 * Maps Planner data between Graph models and internal team-plan types in both directions. Export
 * methods turn a PlannerPlan, bucket or task into its internal form. Import methods build new
 * Graph objects for a destination group, plan or bucket id. Update methods take a source and
 * destination pair. Methods that handle tasks also take a user dictionary keyed by string, and
 * task details have their own builders that receive the existing PlannerTaskDetails.
 */
using mireza.Migration.Core.InternalObjects.TeamPlanner;
using mireza.Migration.Core.OneDriveSharePoint;
using Microsoft.Graph.Models;
using System.Collections.Generic;

namespace mireza.Migration.SharePoint.O365Group.Interfaces
{
    public interface ITeamPlanBuilder
    {
        /// <summary>
        /// The plan's bucket and task ids are supplied as separate lists rather than read from the
        /// PlannerPlan argument.
        /// </summary>
        InternalTeamPlan BuildInternalTeamPlanExport
            (PlannerPlan teamPlan,
            List<string> bucketIds,
            List<string> taskIds);
        PlannerPlan BuildTeamPlanImport
            (InternalTeamPlan internalTeamPlan,
            string destinationGroupId);
        PlannerPlan BuildTeamPlanUpdate
            (InternalTeamPlan sourceTeamPlan,
            InternalTeamPlan destinationTeamPlan);
        InternalTeamPlanTask BuildInternalTeamPlanTaskExport
            (PlannerTask teamPlanTask,
            IDictionary<string, UserGroupDetailed> allSourceUsers);
        PlannerTask BuildTeamTaskImport
            (InternalTeamPlanTask internalTeamPlanTask,
            string destinationPlanId,
            string destinationBucketId,
            IDictionary<string, UserGroupDetailed> allDestinationUsers);
        /// <summary>
        /// The details are built from the internal task together with oldDetails, the
        /// PlannerTaskDetails passed in by the caller.
        /// </summary>
        PlannerTaskDetails BuildTeamTaskDetailsImport
            (InternalTeamPlanTask internalTeamPlanTask,
            PlannerTaskDetails oldDetails);
        InternalTeamPlanBucket BuildInternalTeamPlanBucketExport
            (PlannerBucket teamPlanBucket);
        PlannerBucket BuildTeamBucketImport
            (InternalTeamPlanBucket internalTeamPlanBucket,
            string destinationPlanId);
        PlannerBucket BuildTeamBucketUpdate
            (InternalTeamPlanBucket sourceBucket,
            InternalTeamPlanBucket destinationBucket);
        PlannerTask BuildTeamTaskUpdate
            (InternalTeamPlanTask sourceTask,
            InternalTeamPlanTask destinationTask,
            IDictionary<string, UserGroupDetailed> allUsers);
        /// <summary>
        /// Takes both internal tasks and the destination's current details, so the result can
        /// depend on what already exists at the destination.
        /// </summary>
        PlannerTaskDetails BuildTeamTaskDetailsUpdate
            (InternalTeamPlanTask sourceTask,
            InternalTeamPlanTask destinationTask,
            PlannerTaskDetails destinationTaskDetails,
            IDictionary<string, UserGroupDetailed> allUsers);
        TeamsTab BuildTeamPlanTabImport(string tenantName, string planId, string displayName);
        /// <summary>
        /// Returns a single bool computed from the source and destination assignment lists.
        /// </summary>
        bool CompareAssignments(List<TeamPlanAssignment> srcAssignments, List<TeamPlanAssignment> destAssignments);
        PlannerPlanDetails BuildTeamPlanDetailsImport(PlanDetails plannerPlanDetails);
    }
}
