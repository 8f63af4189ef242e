using mireza.Common;
using mireza.Migration.Core.InternalObjects.TeamPlanner;
using mireza.Migration.SharePoint.O365Group.TeamsMetadata;
using Microsoft.Graph.Models;
using System.Collections.Generic;

namespace mireza.Migration.SharePoint.O365Group
{
    public partial class TeamPlannerImporter
    {
        /// <summary>
        /// The exported plan (read from the user's store by its source id) and its plan on the
        /// target: the one made by an earlier run (found through the team metadata), else a new
        /// one with the exported details. (null, null) when the plan was not exported.
        /// </summary>
        private (PlannerPlan plan, InternalTeamPlan importPlan) ReadTeamPlanFromDatabase(string groupId, IDbAccess planDbAccess)
        {
            var importPlan = new InternalTeamPlan();
            if (!planDbAccess.Load(importPlan, groupId))
            {
                Logger.Warn("Plan {0} was not exported", groupId);
                return (null, null);
            }

            var destinationId = this.GetTeamPlanBucketDestinationId(importPlan.Id, TeamMetadataItemType.Plan);
            if (!string.IsNullOrEmpty(destinationId))
            {
                return (this._graphServiceReader.GetTeamPlanById(destinationId), importPlan);
            }

            var plan = this._graphServiceWriter.CreateTeamPlan(this._teamPlanBuilder.BuildTeamPlanImport(importPlan, this._destinationGroupId));
            this._plans_metadataEntriestoBeAdded.Add(new TeamMetadataEntry
            {
                TeamMetadataSourceId = importPlan.Id,
                TeamMetadataDestinationId = plan.Id,
                TeamMetadataItemType = TeamMetadataItemType.Plan
            });

            if (importPlan.Details != null)
            {
                this.AddTeamPlanDetails(importPlan, new InternalTeamPlan { Details = new PlanDetails() }, plan.Id, this._graphServiceReader.GetTeamPlanDetails(plan.Id));
            }

            return (plan, importPlan);
        }

        /// <summary>An exported bucket on the target plan: reused when made before, else created. Null when not exported.</summary>
        private PlannerBucket ReadTeamPlanBucketFromDatabase(string bucketId, string planId, IDbAccess bucketDbAccess)
        {
            var importBucket = new InternalTeamPlanBucket();
            if (!bucketDbAccess.Load(importBucket, bucketId))
            {
                Logger.Warn("Bucket {0} was not exported", bucketId);
                return null;
            }

            var destinationId = this.GetTeamPlanBucketDestinationId(bucketId, TeamMetadataItemType.Bucket);
            if (!string.IsNullOrEmpty(destinationId))
            {
                return this._graphServiceReader.GetTeamPlanBucketById(destinationId);
            }

            var bucket = this._graphServiceWriter.CreateTeamPlanBucket(this._teamPlanBuilder.BuildTeamBucketImport(importBucket, planId));
            this._plans_metadataEntriestoBeAdded.Add(new TeamMetadataEntry
            {
                TeamMetadataSourceId = bucketId,
                TeamMetadataDestinationId = bucket.Id,
                TeamMetadataItemType = TeamMetadataItemType.Bucket
            });
            return bucket;
        }

        /// <summary>
        /// An exported task in its bucket on the target plan, with its details (assignees are
        /// resolved among the target's users). A task made by an earlier run is left as it is.
        /// </summary>
        private void ReadTeamPlanTaskFromDatabase(string taskId, string planId, Dictionary<string, string> indexedBuckets, IDbAccess taskDbAccess)
        {
            var importTask = new InternalTeamPlanTask();
            if (!taskDbAccess.Load(importTask, taskId))
            {
                Logger.Warn("Task {0} was not exported", taskId);
                return;
            }

            if (!string.IsNullOrEmpty(this.GetTeamPlanBucketDestinationId(taskId, TeamMetadataItemType.Task)))
            {
                return;
            }

            indexedBuckets.TryGetValue(importTask.BucketId ?? string.Empty, out var bucketId);
            var task = this._graphServiceWriter.CreateTeamPlanTask(
                this._teamPlanBuilder.BuildTeamTaskImport(importTask, planId, bucketId, this._graphServiceReader.AllUsers));
            this._plans_metadataEntriestoBeAdded.Add(new TeamMetadataEntry
            {
                TeamMetadataSourceId = taskId,
                TeamMetadataDestinationId = task.Id,
                TeamMetadataItemType = TeamMetadataItemType.Task
            });

            var details = this._graphServiceReader.GetTeamPlanTaskDetails(task.Id);
            var newDetails = this._teamPlanBuilder.BuildTeamTaskDetailsImport(importTask, details);
            if (details != null && newDetails != null)
            {
                this._graphServiceWriter.UpdateTeamPlanTaskDetails(task.Id, newDetails, EtagHelper.GetEtag(details));
            }
        }
    }
}
