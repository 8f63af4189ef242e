/*
 * Converts Microsoft Graph Planner objects (plans, plan details, buckets, tasks and task details)
 * into the migration's internal records on export. It also turns those records back into Graph
 * payloads that create or partly update objects in a destination group, and builds a Teams tab
 * that points at a plan. Export fills missing Graph values with sentinels (the epoch time, -1,
 * empty strings, empty lists) and resolves user ids to emails through the source user map. Import
 * and update builders skip those sentinels and map emails back to destination user ids. Update
 * builders set only the fields that differ from the destination record. The configuration and
 * session user id given to a constructor go to the internal record constructors, user resolution
 * and document lookup; no other state is kept between calls.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.InternalObjects.TeamPlanner;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.SharePoint.O365Group.Interfaces;
using Microsoft.Graph.Models;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Web;

namespace mireza.Migration.SharePoint.O365Group
{
    // This class is responsible for building the Teams Plan objects.
    public class TeamPlanBuilder : ITeamPlanBuilder
    {
        // Private fields
        private readonly Configuration configuration;
        private readonly Logger Logger = LogManager.GetLogger("TeamPlanBuilder");
        /// <summary>
        /// Stays null when the one-argument constructor is used. It is passed to every internal
        /// record this class creates and to the migrated-document lookup for references.
        /// </summary>
        private readonly string sessionUserId;
        /// <summary>
        /// Pairs of an encoded sequence and its replacement text. They are handed to
        /// StringUtil.ApplyCustomConversions to make one of the alternate URL forms tried when
        /// matching a reference to a migrated document.
        /// </summary>
        private readonly string[,] charsToReplace = { { "%2520", " " }, { "%20", " " }, { "%2020", " " }, { "%27", "'" }, { "%c2%a0", " " }, { "%2c", "," }, { "%26", "&" } };
        /// <summary>
        /// The tenant name fills {0} and the plan id fills {1}. The resulting URL is used as the
        /// tab's website, remove and content URL.
        /// </summary>
        public const string TEAM_PLAN_TAB_WEBSITE_URL_FORMAT = "https://tasks.office.com/{0}/Home/PlannerFrame?page=7&planId={1}";
        public const string TEAM_PLAN_TAB_ODATA_BIND_FORMAT = "https://graph.microsoft.com/v1.0/appCatalogs/teamsApps/{0}";
        public const string TEAM_PLANNER_APP_ID = "com.microsoft.teamspace.tab.planner";

        /// <summary>
        /// Only the configuration is required here, so sessionUserId stays null for every record
        /// this instance builds.
        /// </summary>
        public TeamPlanBuilder(Configuration configuration)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));

            this.configuration = configuration;
        }

        /// <summary>
        /// The user id is stored unchecked; a null or empty value is passed on as it is.
        /// </summary>
        public TeamPlanBuilder(Configuration configuration, string userId)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));

            this.configuration = configuration;
            sessionUserId = userId;
        }

        /// <summary>
        /// Null bucket or task id lists become empty lists, so callers can always enumerate them. A
        /// missing creation time becomes the epoch sentinel. The plan's Owner is stored as GroupId.
        /// </summary>
        public InternalTeamPlan BuildInternalTeamPlanExport(PlannerPlan teamPlan, List<string> bucketIds, List<string> taskIds)
        {
            ThrowIf.Argument.IsNull(teamPlan, nameof(teamPlan));

            // Details are converted through BuildTeamPlanDetailsExport, which reads
            // teamPlan.Details.CategoryDescriptions directly, so both must be present.
            InternalTeamPlan teamPlanId = new InternalTeamPlan(configuration, sessionUserId)
            {
                // InternalBase.
                Id = teamPlan.Id,

                // InternalEntity.
                CreatedDateTime = teamPlan.CreatedDateTime ?? DateTimeUtility.EpochTime,

                // InternalTeamPlan.
                GroupId = teamPlan.Owner,
                Title = teamPlan.Title,
                BucketIds = bucketIds ?? new List<string>(),
                TaskIds = taskIds ?? new List<string>(),

                // PlannerPlan.
                Details = BuildTeamPlanDetailsExport(teamPlan.Details)
            };

            return teamPlanId;
        }

        /// <summary>
        /// Copies each of the 25 category labels from the Graph details into the internal type.
        /// Nothing else from the details, such as sharing, is carried over.
        /// </summary>
        public mireza.Migration.Core.InternalObjects.TeamPlanner.PlanDetails BuildTeamPlanDetailsExport(PlannerPlanDetails plannerPlanDetails)
        {
            CategoryDescriptions categoryDescriptions = new CategoryDescriptions
            {
                Category1 = plannerPlanDetails.CategoryDescriptions.Category1,
                Category10 = plannerPlanDetails.CategoryDescriptions.Category10,
                Category11 = plannerPlanDetails.CategoryDescriptions.Category11,
                Category12 = plannerPlanDetails.CategoryDescriptions.Category12,
                Category13 = plannerPlanDetails.CategoryDescriptions.Category13,
                Category14 = plannerPlanDetails.CategoryDescriptions.Category14,
                Category15 = plannerPlanDetails.CategoryDescriptions.Category15,
                Category16 = plannerPlanDetails.CategoryDescriptions.Category16,
                Category17 = plannerPlanDetails.CategoryDescriptions.Category17,
                Category18 = plannerPlanDetails.CategoryDescriptions.Category18,
                Category19 = plannerPlanDetails.CategoryDescriptions.Category19,
                Category2 = plannerPlanDetails.CategoryDescriptions.Category2,
                Category20 = plannerPlanDetails.CategoryDescriptions.Category20,
                Category21 = plannerPlanDetails.CategoryDescriptions.Category21,
                Category22 = plannerPlanDetails.CategoryDescriptions.Category22,
                Category23 = plannerPlanDetails.CategoryDescriptions.Category23,
                Category24 = plannerPlanDetails.CategoryDescriptions.Category24,
                Category25 = plannerPlanDetails.CategoryDescriptions.Category25,
                Category3 = plannerPlanDetails.CategoryDescriptions.Category3,
                Category4 = plannerPlanDetails.CategoryDescriptions.Category4,
                Category5 = plannerPlanDetails.CategoryDescriptions.Category5,
                Category6 = plannerPlanDetails.CategoryDescriptions.Category6,
                Category7 = plannerPlanDetails.CategoryDescriptions.Category7,
                Category8 = plannerPlanDetails.CategoryDescriptions.Category8,
                Category9 = plannerPlanDetails.CategoryDescriptions.Category9
            };

            PlanDetails planDetailsactual = new PlanDetails
            {
                CategoryDescriptions = categoryDescriptions
            };

            return planDetailsactual;
        }

        /// <summary>
        /// Mirror of BuildTeamPlanDetailsExport: the same 25 labels are copied back into a Graph
        /// PlannerCategoryDescriptions for use in a plan creation payload.
        /// </summary>
        public PlannerPlanDetails BuildTeamPlanDetailsImport(mireza.Migration.Core.InternalObjects.TeamPlanner.PlanDetails plannerPlanDetails)
        {
            PlannerCategoryDescriptions categoryDescriptions = new PlannerCategoryDescriptions
            {
                Category1 = plannerPlanDetails.CategoryDescriptions.Category1,
                Category10 = plannerPlanDetails.CategoryDescriptions.Category10,
                Category11 = plannerPlanDetails.CategoryDescriptions.Category11,
                Category12 = plannerPlanDetails.CategoryDescriptions.Category12,
                Category13 = plannerPlanDetails.CategoryDescriptions.Category13,
                Category14 = plannerPlanDetails.CategoryDescriptions.Category14,
                Category15 = plannerPlanDetails.CategoryDescriptions.Category15,
                Category16 = plannerPlanDetails.CategoryDescriptions.Category16,
                Category17 = plannerPlanDetails.CategoryDescriptions.Category17,
                Category18 = plannerPlanDetails.CategoryDescriptions.Category18,
                Category19 = plannerPlanDetails.CategoryDescriptions.Category19,
                Category2 = plannerPlanDetails.CategoryDescriptions.Category2,
                Category20 = plannerPlanDetails.CategoryDescriptions.Category20,
                Category21 = plannerPlanDetails.CategoryDescriptions.Category21,
                Category22 = plannerPlanDetails.CategoryDescriptions.Category22,
                Category23 = plannerPlanDetails.CategoryDescriptions.Category23,
                Category24 = plannerPlanDetails.CategoryDescriptions.Category24,
                Category25 = plannerPlanDetails.CategoryDescriptions.Category25,
                Category3 = plannerPlanDetails.CategoryDescriptions.Category3,
                Category4 = plannerPlanDetails.CategoryDescriptions.Category4,
                Category5 = plannerPlanDetails.CategoryDescriptions.Category5,
                Category6 = plannerPlanDetails.CategoryDescriptions.Category6,
                Category7 = plannerPlanDetails.CategoryDescriptions.Category7,
                Category8 = plannerPlanDetails.CategoryDescriptions.Category8,
                Category9 = plannerPlanDetails.CategoryDescriptions.Category9
            };

            PlannerPlanDetails planDetailsactual = new PlannerPlanDetails
            {
                CategoryDescriptions = categoryDescriptions
            };

            return planDetailsactual;
        }

        /// <summary>
        /// The destination group must be non-empty because it becomes the new plan's Owner. The
        /// source GroupId, id and bucket and task lists are not copied, since the plan is created
        /// fresh.
        /// </summary>
        public PlannerPlan BuildTeamPlanImport(InternalTeamPlan internalTeamPlan, string destinationGroupId)
        {
            ThrowIf.Argument.IsNull(internalTeamPlan, nameof(internalTeamPlan));
            ThrowIf.Argument.IsEmpty(destinationGroupId, nameof(destinationGroupId));

            PlannerPlan planImport = new PlannerPlan
            {
                Title = internalTeamPlan.Title,
                Owner = destinationGroupId,
                Details = BuildTeamPlanDetailsImport(internalTeamPlan.Details)
            };

            return planImport;
        }

        /// <summary>
        /// Returns an otherwise empty plan that carries only a Title, and only when the two titles
        /// differ beyond letter case. For example, "Sprint" and "SPRINT" give an empty payload,
        /// while "Sprint" and "Sprint 2" set Title to the source value.
        /// </summary>
        public PlannerPlan BuildTeamPlanUpdate(InternalTeamPlan sourceTeamPlan, InternalTeamPlan destinationTeamPlan)
        {
            ThrowIf.Argument.IsNull(sourceTeamPlan, nameof(sourceTeamPlan));
            ThrowIf.Argument.IsNull(destinationTeamPlan, nameof(destinationTeamPlan));

            PlannerPlan teamPlanUpdate = new PlannerPlan();
            if (!string.Equals(sourceTeamPlan.Title, destinationTeamPlan.Title, StringComparison.InvariantCultureIgnoreCase))
            {
                teamPlanUpdate.Title = sourceTeamPlan.Title;
            }

            return teamPlanUpdate;
        }

        /// <summary>
        /// Flattens a Graph task and its details into one internal record. Missing values are
        /// turned into sentinels that the import and update builders test for: the epoch time for
        /// dates, -1 for PercentComplete, Priority and PreviewType, an empty string for ids and
        /// description, and a single space for an empty AssigneePriority.
        /// </summary>
        public InternalTeamPlanTask BuildInternalTeamPlanTaskExport(PlannerTask teamPlanTask, IDictionary<string, UserGroupDetailed> allSourceUsers)
        {
            ThrowIf.Argument.IsNull(teamPlanTask, nameof(teamPlanTask));
            ThrowIf.Argument.IsNull(allSourceUsers, nameof(allSourceUsers));

            // Details may be absent, so checklist, description and references fall back through
            // the null-conditional reads to empty results.
            InternalTeamPlanTask teamPlanTaskId = new InternalTeamPlanTask(configuration, sessionUserId)
            {
                // InternalBase.
                Id = teamPlanTask.Id,

                // PlannerTask.
                AppliedCategories = AppliedCategories(teamPlanTask.AppliedCategories),
                AssigneePriority = !string.IsNullOrEmpty(teamPlanTask.AssigneePriority) ? teamPlanTask.AssigneePriority : " ",
                Assignments = Assignments(teamPlanTask.Assignments, allSourceUsers),
                BucketId = teamPlanTask.BucketId,
                Checklist = Checklist(teamPlanTask.Details?.Checklist),
                CompletedById = teamPlanTask.CompletedBy?.User?.Id ?? string.Empty,
                CompletedDateTime = teamPlanTask.CompletedDateTime ?? DateTimeUtility.EpochTime,
                ConversationThreadId = teamPlanTask.ConversationThreadId ?? string.Empty,
                CreatedById = teamPlanTask.CreatedBy?.User?.Id ?? string.Empty,
                CreatedDateTime = teamPlanTask.CreatedDateTime ?? DateTimeUtility.EpochTime,
                Description = teamPlanTask.Details?.Description ?? string.Empty,
                DueDateTime = teamPlanTask.DueDateTime ?? DateTimeUtility.EpochTime,
                PercentComplete = teamPlanTask.PercentComplete ?? -1,
                PlanId = teamPlanTask.PlanId,
                StartDateTime = teamPlanTask.StartDateTime ?? DateTimeUtility.EpochTime,
                Title = teamPlanTask.Title,
                PreviewType = teamPlanTask.PreviewType == null ? -1 : (int)teamPlanTask.PreviewType,

                // InternalEntity.
                Refs = References(teamPlanTask.Details?.References),

                // InternalTeamPlanTask.
                Priority = teamPlanTask.Priority ?? -1
            };

            // Creator and completer are also kept as emails looked up in the source user map.
            // Import matches users by email in the destination tenant, where the ids differ.
            string createdByEmail = TeamsUserResolver.ResolveUserEmailByUniqueId(teamPlanTask.CreatedBy?.User?.Id, allSourceUsers);
            teamPlanTaskId.CreatedByEmail = !string.IsNullOrEmpty(createdByEmail) ? createdByEmail : string.Empty;

            // An unresolved id gives an empty string rather than null, which BuildTeamTaskImport
            // treats as "no user".
            string completedByEmail = TeamsUserResolver.ResolveUserEmailByUniqueId(teamPlanTask.CompletedBy?.User?.Id, allSourceUsers);
            teamPlanTaskId.CompletedByEmail = !string.IsNullOrEmpty(completedByEmail) ? completedByEmail : string.Empty;

            return teamPlanTaskId;
        }

        /// <summary>
        /// Builds the creation payload for a task in an already created destination plan and
        /// bucket. Fields holding export sentinels are left unset so Graph applies its own
        /// defaults. Checklist, description and references are not set here; they go in the details
        /// payload from BuildTeamTaskDetailsImport.
        /// </summary>
        public PlannerTask BuildTeamTaskImport(mireza.Migration.Core.InternalObjects.TeamPlanner.InternalTeamPlanTask internalTeamPlanTask, string destinationPlanId, string destinationBucketId, IDictionary<string, UserGroupDetailed>allDestinationUsers)
        {
            ThrowIf.Argument.IsNull(internalTeamPlanTask, nameof(internalTeamPlanTask));
            ThrowIf.Argument.IsNull(destinationPlanId, nameof(destinationPlanId));
            ThrowIf.Argument.IsNull(destinationBucketId, nameof(destinationBucketId));
            ThrowIf.Argument.IsNull(allDestinationUsers, nameof(allDestinationUsers));

            // The three board format objects are set empty rather than left null.
            PlannerTask teamPlanTaskImport = new PlannerTask
            {
                Title = internalTeamPlanTask.Title,
                PlanId = destinationPlanId,
                BucketId = destinationBucketId,
                BucketTaskBoardFormat = new PlannerBucketTaskBoardTaskFormat
                {
                },
                ProgressTaskBoardFormat = new PlannerProgressTaskBoardTaskFormat
                {
                },
                AssignedToTaskBoardFormat = new PlannerAssignedToTaskBoardTaskFormat
                {
                }
            };
            // -1 is the export sentinel for "no priority". Any other value, including 0, is sent.
            if (internalTeamPlanTask.Priority != -1)
            {
                teamPlanTaskImport.Priority = internalTeamPlanTask.Priority;
            }

            // Passing null as the destination list means only the source categories are written,
            // with no extra false entries added.
            teamPlanTaskImport.AppliedCategories = AppliedCategories(internalTeamPlanTask.AppliedCategories, null);
            // Assignees that cannot be matched by email in the destination are dropped with a
            // warning inside Assignments.
            teamPlanTaskImport.Assignments = Assignments(internalTeamPlanTask.Assignments, allDestinationUsers);
            // The creator is set only when a stored email resolves to a destination user id.
            // Otherwise CreatedBy is left for Graph to fill in.
            if(!string.IsNullOrEmpty(internalTeamPlanTask.CreatedByEmail))
            {
                string createdById = TeamsUserResolver.ResolveUserIdByEmail(configuration, internalTeamPlanTask.CreatedByEmail, allDestinationUsers, true);
                if (!string.IsNullOrEmpty(createdById))
                {
                    teamPlanTaskImport.CreatedBy = new IdentitySet
                    {
                        User = new Identity
                        {
                            Id = createdById,
                            OdataType = "#microsoft.graph.identity"
                        }
                    };
                }
            }

            if(!string.IsNullOrEmpty(internalTeamPlanTask.CompletedByEmail))
            {
                string completedById = TeamsUserResolver.ResolveUserIdByEmail(configuration, internalTeamPlanTask.CompletedByEmail, allDestinationUsers, true);
                if (!string.IsNullOrEmpty(completedById))
                {
                    teamPlanTaskImport.CompletedBy = new IdentitySet
                    {
                        User = new Identity
                        {
                            Id = completedById,
                            OdataType = "#microsoft.graph.identity"
                        }
                    };
                }
            }

            // The epoch time marks a date that was missing at export, so it is never sent as a
            // real date. StartDateTime below follows the same rule.
            if (internalTeamPlanTask.DueDateTime != DateTimeUtility.EpochTime)
            {
                teamPlanTaskImport.DueDateTime = internalTeamPlanTask.DueDateTime;
            }

            // -1 means the source had no PercentComplete, so 0 is still sent as a real value.
            if (internalTeamPlanTask.PercentComplete != -1)
            {
                teamPlanTaskImport.PercentComplete = internalTeamPlanTask.PercentComplete;
            }

            if (internalTeamPlanTask.StartDateTime != DateTimeUtility.EpochTime)
            {
                teamPlanTaskImport.StartDateTime = internalTeamPlanTask.StartDateTime;
            }

            return teamPlanTaskImport;
        }

        /// <summary>
        /// Builds the details payload sent after a task exists. oldDetails are the destination's
        /// current details and act as the base for the checklist merge and the preview type
        /// comparison.
        /// </summary>
        public PlannerTaskDetails BuildTeamTaskDetailsImport(InternalTeamPlanTask srcInternalTeamPlanTask, PlannerTaskDetails oldDetails)
        {
            ThrowIf.Argument.IsNull(srcInternalTeamPlanTask, nameof(srcInternalTeamPlanTask));
            // The checklist merge starts from the destination checklist, so items present only in
            // the destination are written as null entries in this payload.
            PlannerTaskDetails teamTaskDetailsImport = new PlannerTaskDetails
            {
                Checklist = Checklist(srcInternalTeamPlanTask.Checklist, oldDetails),
                References = References(srcInternalTeamPlanTask.Refs)
            };

            // An empty source description is not sent, so an existing destination description is
            // kept.
            if (!string.IsNullOrEmpty(srcInternalTeamPlanTask.Description))
            {
                teamTaskDetailsImport.Description = srcInternalTeamPlanTask.Description;
            }

            // PreviewType is sent only when the source had one and it differs from the
            // destination's current value.
            if (srcInternalTeamPlanTask.PreviewType != -1)
            {
                PlannerPreviewType previewType = (PlannerPreviewType)srcInternalTeamPlanTask.PreviewType;
                    if (oldDetails.PreviewType != previewType)
                {
                    teamTaskDetailsImport.PreviewType = previewType;
                }
            }
            return teamTaskDetailsImport;
        }

        /// <summary>
        /// The bucket id is stored both as the record Id and as BucketId.
        /// </summary>
        public InternalTeamPlanBucket BuildInternalTeamPlanBucketExport(PlannerBucket teamPlanBucket)
        {
            ThrowIf.Argument.IsNull(teamPlanBucket, nameof(teamPlanBucket));

            InternalTeamPlanBucket teamPlanBucketId = new InternalTeamPlanBucket(configuration, sessionUserId)
            {
                // InternalBase.
                Id = teamPlanBucket.Id,

                // InternalTeamPlanBucket.
                 BucketId=teamPlanBucket.Id,
                 Name=teamPlanBucket.Name,
                 PlanId = teamPlanBucket.PlanId,

            };

            return teamPlanBucketId;
        }

        /// <summary>
        /// Only the name is carried over. The bucket is attached to the destination plan, which
        /// must be non-empty.
        /// </summary>
        public PlannerBucket BuildTeamBucketImport(InternalTeamPlanBucket internalTeamPlanBucket, string destinationPlanId)
        {
            ThrowIf.Argument.IsNull(internalTeamPlanBucket, nameof(internalTeamPlanBucket));
            ThrowIf.Argument.IsEmpty(destinationPlanId, nameof(destinationPlanId));
            PlannerBucket planBucketImport = new PlannerBucket
            {
                Name = internalTeamPlanBucket.Name,
                PlanId = destinationPlanId,
            };

            return planBucketImport;
        }

        /// <summary>
        /// As with BuildTeamPlanUpdate, a name that differs only in letter case yields an empty
        /// payload.
        /// </summary>
        public PlannerBucket BuildTeamBucketUpdate(InternalTeamPlanBucket sourceBucket, InternalTeamPlanBucket destinationBucket)
        {
            ThrowIf.Argument.IsNull(sourceBucket, nameof(sourceBucket));
            ThrowIf.Argument.IsNull(destinationBucket, nameof(destinationBucket));

            PlannerBucket teamBucketUpdate = new PlannerBucket();
            if (!string.Equals(sourceBucket.Name, destinationBucket.Name, StringComparison.InvariantCultureIgnoreCase))
            {
                teamBucketUpdate.Name = sourceBucket.Name;
            }

            return teamBucketUpdate;
        }

        /// <summary>
        /// Produces a sparse task payload containing only the fields where the source differs from
        /// the destination record, so unchanged fields are left untouched. Date, PercentComplete
        /// and PreviewType changes are skipped when the source holds the export sentinel, so
        /// missing source values never clear destination values.
        /// </summary>
        public PlannerTask BuildTeamTaskUpdate(InternalTeamPlanTask sourceTask, InternalTeamPlanTask destinationTask, IDictionary<string,UserGroupDetailed> allUsers)
        {
            ThrowIf.Argument.IsNull(sourceTask, nameof(sourceTask));
            ThrowIf.Argument.IsNull(destinationTask, nameof(destinationTask));
            ThrowIf.Argument.IsNull(allUsers, nameof(allUsers));

            PlannerTask teamPlanTaskUpdateImport = new PlannerTask();

            // When the categories differ, the rebuilt dictionary also lists destination-only
            // categories as false, which removes them.
            if(!sourceTask.AppliedCategories.Equals(destinationTask.AppliedCategories))
            {
                teamPlanTaskUpdateImport.AppliedCategories = AppliedCategories(sourceTask.AppliedCategories, destinationTask.AppliedCategories);
            }

            // Assignments are compared by email after domain replacement. Assignments are rebuilt
            // from source emails resolved in the given user map only when the sets differ.
            if(!CompareAssignments( sourceTask.Assignments, destinationTask.Assignments))
            {
                teamPlanTaskUpdateImport.Assignments = Assignments(sourceTask.Assignments, allUsers);
            }

            // Example: if the source due date is the epoch sentinel and the destination has a
            // date, nothing is sent, and the destination date stays.
            if (sourceTask.DueDateTime != DateTimeUtility.EpochTime && sourceTask.DueDateTime != destinationTask.DueDateTime)
            {
                teamPlanTaskUpdateImport.DueDateTime = sourceTask.DueDateTime;
            }

            if (sourceTask.PercentComplete != -1 && sourceTask.PercentComplete != destinationTask.PercentComplete)
            {
                teamPlanTaskUpdateImport.PercentComplete = sourceTask.PercentComplete;
            }
            if (sourceTask.StartDateTime != DateTimeUtility.EpochTime && sourceTask.StartDateTime != destinationTask.StartDateTime)
            {
                teamPlanTaskUpdateImport.StartDateTime = sourceTask.StartDateTime;
            }
            // Title is compared without regard to letter case, so a change in casing alone is not
            // pushed.
            if (!string.Equals(sourceTask.Title, destinationTask.Title, StringComparison.InvariantCultureIgnoreCase))
            {
                teamPlanTaskUpdateImport.Title = sourceTask.Title;
            }
            // Priority is copied whenever the two values differ.
            if (sourceTask.Priority != destinationTask.Priority)
            {
                teamPlanTaskUpdateImport.Priority = sourceTask.Priority;
            }
            if (sourceTask.PreviewType != -1 && sourceTask.PreviewType != destinationTask.PreviewType)
            {
                teamPlanTaskUpdateImport.PreviewType = (PlannerPreviewType)sourceTask.PreviewType;
            }

            return teamPlanTaskUpdateImport;
        }

        /// <summary>
        /// Detail counterpart of BuildTeamTaskUpdate. destinationTaskDetails is the live
        /// destination details object used as the base for the checklist merge. An empty
        /// description in the source is sent when the destination's differs, unlike in
        /// BuildTeamTaskDetailsImport.
        /// </summary>
        public PlannerTaskDetails BuildTeamTaskDetailsUpdate(InternalTeamPlanTask sourceTask, InternalTeamPlanTask destinationTask, PlannerTaskDetails destinationTaskDetails, IDictionary<string, UserGroupDetailed> allUsers)
        {
            ThrowIf.Argument.IsNull(sourceTask, nameof(sourceTask));
            ThrowIf.Argument.IsNull(destinationTask, nameof(destinationTask));
            ThrowIf.Argument.IsNull(allUsers, nameof(allUsers));

            PlannerTaskDetails teamTaskDetailUpdateImport = new PlannerTaskDetails();

            // When the checklists differ, the whole list is rebuilt from the source on top of the
            // destination checklist rather than sent item by item.
            if (!sourceTask.Checklist.Equals(destinationTask.Checklist))
            {
                teamTaskDetailUpdateImport.Checklist = Checklist(sourceTask.Checklist, destinationTaskDetails);
            }

            if (!string.Equals(sourceTask.Description, destinationTask.Description, StringComparison.InvariantCultureIgnoreCase))
            {
                teamTaskDetailUpdateImport.Description = sourceTask.Description;
            }

            if (sourceTask.PreviewType != -1 && sourceTask.PreviewType != destinationTask.PreviewType)
            {
                teamTaskDetailUpdateImport.PreviewType = (PlannerPreviewType)sourceTask.PreviewType;
            }

            // References are rebuilt from the source only when they differ. Each one still has to
            // match a migrated document to be included.
            if (!sourceTask.Refs.Equals(destinationTask.Refs))
            {
                teamTaskDetailUpdateImport.References = References(sourceTask.Refs);
            }

            return teamTaskDetailUpdateImport;
        }
        /// <summary>
        /// All three inputs must be non-empty. The plan id becomes the tab's EntityId and fills the
        /// Planner frame URL, which is used for the website, remove and content URLs alike.
        /// </summary>
        public TeamsTab BuildTeamPlanTabImport(string tenantName, string planId, string displayName)
        {
            ThrowIf.Argument.IsEmpty(tenantName, nameof(tenantName));
            ThrowIf.Argument.IsEmpty(planId, nameof(planId));
            ThrowIf.Argument.IsEmpty(displayName, nameof(displayName));

            string websiteUrl = string.Format(TEAM_PLAN_TAB_WEBSITE_URL_FORMAT, tenantName, planId);
            // The tab is tied to the Planner app through an OData bind entry in AdditionalData
            // rather than a typed property.
            TeamsTab teamsTab = new TeamsTab
            {
                DisplayName = displayName,
                Configuration = new TeamsTabConfiguration
                {
                    EntityId = planId,
                    WebsiteUrl = websiteUrl,
                    RemoveUrl = websiteUrl,
                    ContentUrl = websiteUrl
                },
                AdditionalData = new Dictionary<string, object>
                {
                    { "teamsApp@odata.bind", string.Format(TEAM_PLAN_TAB_ODATA_BIND_FORMAT, TEAM_PLANNER_APP_ID) }
                }
            };

            return teamsTab;
        }

        /// <summary>
        /// Returns true when both lists name the same assignees, counting duplicates and ignoring
        /// order and case. Null lists count as empty, so null and empty compare equal. Source
        /// emails go through domain replacement first; destination emails are used as they are, so
        /// they are expected to be in destination form already.
        /// </summary>
        public bool CompareAssignments(List<TeamPlanAssignment> srcAssignments, List<TeamPlanAssignment> destAssignments)
        {
            if (srcAssignments == null)
                srcAssignments = new List<TeamPlanAssignment>();

            if (destAssignments == null)
                destAssignments = new List<TeamPlanAssignment>();

            // A source assignment with a null email still adds a null entry, so it takes part in
            // the count and the ordering.
            List<string> srcAssignmentIds = new List<string>();
            foreach (TeamPlanAssignment srcAssignment in srcAssignments)
            {
                string srcAssignmentUpn = srcAssignment.AssignedToEmail;
                if (srcAssignmentUpn != null)
                    DomainReplacer.ReplaceDomainAddreses(ref srcAssignmentUpn, DomainReplacementType.AllMatchingIdentities, configuration);
                srcAssignmentIds.Add(srcAssignmentUpn?.ToLower());
            }

            // Example: source emails "b@x" and "A@x" and destination emails "a@x" and "B@x" both
            // sort to a, b, so the method returns true. Source "a@x" against destination "a@x" and
            // "a@x" returns false because the counts differ.
            List<string> destAssignmentIds = destAssignments.Select(p => p.AssignedToEmail).ToList().OrderBy(p => p, StringComparer.InvariantCultureIgnoreCase).ToList();

            return srcAssignmentIds.OrderBy(p => p, StringComparer.InvariantCultureIgnoreCase).ToList().SequenceEqual(destAssignmentIds, StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Export conversion of category flags. A null input gives an empty internal set rather
        /// than null. Only entries whose value parses as a boolean are kept.
        /// </summary>
        private TeamPlanAppliedCategories AppliedCategories(PlannerAppliedCategories srcAppliedCategories)
        {
            if (srcAppliedCategories == null)
                return new TeamPlanAppliedCategories();

            TeamPlanAppliedCategories teamPlanAppliedCategories = new TeamPlanAppliedCategories();
            if (srcAppliedCategories.AdditionalData != null && srcAppliedCategories.AdditionalData.Any())
            {
                foreach (KeyValuePair<string, object> category in srcAppliedCategories.AdditionalData)
                {
                    // bool.TryParse is applied to the value's text, so both a boolean value and
                    // the text "true" or "false" in any case are kept. An entry whose value is
                    // "abc" or null is dropped.
                    if (category.Value != null && bool.TryParse(category.Value.ToString(), out bool convertedValue))
                    {
                        teamPlanAppliedCategories.AdditionalData.Add(category.Key, convertedValue);
                    }
                }
            }

            return teamPlanAppliedCategories;
        }

        /// <summary>
        /// Builds the Graph category flags from the internal ones. When a destination set is given,
        /// categories present only there are added as false so that the update clears them.
        /// Example: source {category1: true} and destination {category1: true, category4: true}
        /// give {category1: true, category4: false}.
        /// </summary>
        private PlannerAppliedCategories AppliedCategories(TeamPlanAppliedCategories srcInternalAppliedCategories, TeamPlanAppliedCategories destInternalAppliedCategories)
        {
            if (srcInternalAppliedCategories == null)
                return null;

            // https://docs.microsoft.com/en-us/graph/migrate-azure-ad-graph-request-differences#explicit-null-property-values
            //   Unlike Azure AD Graph, Microsoft Graph doesn't allow adding a value of null when updating an object's existing settings list.
            // Per Microsoft documentation: "When adding to an existing collection that includes explicit null values,
            //   you need to set all pre-existing null array values to true, and new null array items to false".
            // Since you CANNOT set these values to 'null' for no explict setting, Graph API wants all the values set to false if they are not present.
            // Create a new PlannerAppliedCategories object since you cannot just update the additional data on the Graph.
            PlannerAppliedCategories plannerAppliedCategories = new PlannerAppliedCategories
            {
                 AdditionalData = new Dictionary<string, object>()
            };
            // If the source set has no dictionary, an empty flags object is returned and
            // destination-only categories are not cleared.
            if (srcInternalAppliedCategories.AdditionalData != null)
            {
                foreach (KeyValuePair<string, bool> srcInternalAppliedCategory in srcInternalAppliedCategories.AdditionalData)
                {
                    plannerAppliedCategories.AdditionalData.Add(srcInternalAppliedCategory.Key, srcInternalAppliedCategory.Value);
                }
                if (destInternalAppliedCategories != null && destInternalAppliedCategories.AdditionalData != null && destInternalAppliedCategories.AdditionalData.Any())
                {
                    // Catch any categories that exist in the dest Plan and not in the source Plan and set them false in source Plan.
                    foreach (KeyValuePair<string, bool> destInternalAppliedCategory in destInternalAppliedCategories.AdditionalData.Where(p => !srcInternalAppliedCategories.AdditionalData.ContainsKey(p.Key)))
                    {
                        plannerAppliedCategories.AdditionalData.Add(destInternalAppliedCategory.Key, false);
                    }
                }
            }
            return plannerAppliedCategories;
        }

        /// <summary>
        /// Export conversion of a checklist. Graph keys become item ids, and items are ordered by
        /// descending OrderHint. Empty or null input gives an empty list. Any exception is logged
        /// and the items converted so far are returned, so a bad checklist does not stop the task
        /// export.
        /// </summary>
        private List<TeamPlanChecklistItem> Checklist(Microsoft.Graph.Models.PlannerChecklistItems srcChecklistItems)
        {
            List<TeamPlanChecklistItem> checkListItems = new List<TeamPlanChecklistItem>();

            try
            {
                if (srcChecklistItems == null || !srcChecklistItems.AdditionalData.Any())
                {
                    return checkListItems;
                }

                // Only entries stored as JSON elements survive PlannerChecklistItems. Entries of
                // any other shape are dropped before ordering.
                foreach (KeyValuePair<string, Microsoft.Graph.Models.PlannerChecklistItem> srcChecklistItem in PlannerChecklistItems(srcChecklistItems.AdditionalData).OrderByDescending(p => p.Value.OrderHint))
                {
                    // An entry whose JSON held null deserializes to a null value and is skipped
                    // here.
                    if (srcChecklistItem.Key != null && srcChecklistItem.Value != null)
                    {
                        TeamPlanChecklistItem checkListItem = new TeamPlanChecklistItem
                        {
                            Id = srcChecklistItem.Key,
                            IsChecked = srcChecklistItem.Value.IsChecked.GetValueOrDefault(),
                            Title = srcChecklistItem.Value.Title,
                            OrderHint = srcChecklistItem.Value.OrderHint
                        };
                        checkListItems.Add(checkListItem);
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Error(exc, "Failed to convert checklist.");
            }
            return checkListItems;
        }

        /// <summary>
        /// Turns a Graph AdditionalData dictionary into typed checklist items keyed as in the
        /// source. Only JsonElement values are deserialized, with case-insensitive property names.
        /// Values of any other type are left out of the result.
        /// </summary>
        public static Dictionary<string, Microsoft.Graph.Models.PlannerChecklistItem> PlannerChecklistItems(IDictionary<string, object> checklistItems)
        {
            Dictionary<string, PlannerChecklistItem> plannerChecklistItems = new Dictionary<string, Microsoft.Graph.Models.PlannerChecklistItem>();
            foreach (KeyValuePair<string, object> checklistItem in checklistItems)
            {
                if (checklistItem.Value is JsonElement jsonElement)
                {
                    Microsoft.Graph.Models.PlannerChecklistItem plannerChecklistItem = JsonSerializer.Deserialize<PlannerChecklistItem>(jsonElement.GetRawText(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                    plannerChecklistItems.Add(checklistItem.Key, plannerChecklistItem);
                }
            }
            return plannerChecklistItems;
        }

        /// <summary>
        /// Builds the checklist for a details payload. The result starts from the destination
        /// checklist when there is one. Every existing key is first set to null, and then each
        /// source item is written under its title with a freshly computed order hint. Keys left
        /// null ask Graph to remove those items. Exceptions are logged, and whatever was built so
        /// far is returned.
        /// </summary>
        private PlannerChecklistItems Checklist(List<TeamPlanChecklistItem> srcInternalChecklistItems, PlannerTaskDetails destPlannerTaskDetails)
        {
            PlannerChecklistItems plannerChecklistItems = null;
            try
            {
                if (destPlannerTaskDetails != null && destPlannerTaskDetails.Checklist != null)
                {
                    plannerChecklistItems = destPlannerTaskDetails.Checklist;
                }
                if (plannerChecklistItems == null)
                {
                    plannerChecklistItems = new PlannerChecklistItems();
                }

                // Only a null source list returns early, with the destination items untouched. An
                // empty list carries on, so every existing destination item is then cleared to
                // null.
                if (srcInternalChecklistItems == null && !CollectionChecks.HasItems(srcInternalChecklistItems))
                {
                    return plannerChecklistItems;
                }

                if (plannerChecklistItems.AdditionalData.Any())
                {
                    // Iterate through any other Checklist Items in the additional data that aren't in the source data, see if there's any other keys.
                    foreach (string checklistItem in plannerChecklistItems.AdditionalData.ToList().Select(p => p.Key))
                    {
                        // This is a non-update since it will be using the key that already exists, setting an explicit null below will clear the null pair.
                        plannerChecklistItems.AdditionalData[checklistItem] = null;
                    }
                }

                // Order Checklist Items before starting so we can assign order hint without counting how many keys are in the source.
                int orderHint = srcInternalChecklistItems.Count;
                // Sorting by descending ordinal OrderHint lets the loop count down. For three
                // items with hints "c", "b" and "a", the order hints become three spaces, two
                // spaces and one space, so the source order is kept.
                foreach (TeamPlanChecklistItem srcInternalChecklistItem in srcInternalChecklistItems.OrderByDescending(to => to.OrderHint, StringComparer.Ordinal))
                {
                    // Keys are item titles, not source ids. A title already written by an earlier
                    // source item is logged and skipped. A destination key with the same title is
                    // written again with the source item.
                    if (plannerChecklistItems.AdditionalData.TryGetValue(srcInternalChecklistItem.Title, out object existingItem) && existingItem != null)
                    {
                        Logger.Trace("Ignored checklist item key '{0}' since one already exists.", srcInternalChecklistItem.Title);
                        continue;
                    }

                    // Writing by indexer replaces a null destination entry with the same title
                    // instead of failing on a duplicate key.
                    plannerChecklistItems.AdditionalData[srcInternalChecklistItem.Title] = new PlannerChecklistItem
                    {
                        IsChecked = srcInternalChecklistItem.IsChecked,
                        OdataType = "microsoft.graph.plannerChecklistItem",
                        Title = srcInternalChecklistItem.Title,
                        OrderHint = CalculateOrderHint(orderHint)
                    };
                    // A skipped duplicate title does not use up an order hint, because the loop
                    // continues before this decrement.
                    orderHint--;
                }
            }
            catch (Exception exc)
            {
                Logger.Error(exc, "Failed to convert checklist.");
            }
            return plannerChecklistItems;
        }

        /// <summary>
        /// Generates assignments from the assignee data.
        /// </summary>
        private List<TeamPlanAssignment> Assignments(PlannerAssignments srcPlannerAssignments, IDictionary<string, UserGroupDetailed> srcAllUsers)
        {
            // Export conversion of assignments. Each key is an Azure AD user id and is paired with
            // the email found for it in the source user map. Null or empty input gives an empty
            // list.
            List<TeamPlanAssignment> internalAssignments = new List<TeamPlanAssignment>();
            if (srcPlannerAssignments == null || !srcPlannerAssignments.AdditionalData.Any())
            {
                return internalAssignments;
            }
            foreach (KeyValuePair<string, object> item in srcPlannerAssignments.AdditionalData)
            {
                // A null value under a user id is skipped, so that user is not recorded as an
                // assignee.
                if (item.Value != null)
                {
                    string aadId = item.Key ?? string.Empty;
                    // The email may come back empty when the id is not in the source map. The
                    // assignment is still kept, but it cannot be matched on import.
                    var email = TeamsUserResolver.ResolveUserEmailByUniqueId(aadId, srcAllUsers);

                    TeamPlanAssignment internalAssignment = new TeamPlanAssignment
                    {
                        AssignedToEmail = email,
                        AssignedToId = aadId
                    };

                    internalAssignments.Add(internalAssignment);
                }
            }

            return internalAssignments;
        }

        /// <summary>
        /// Import conversion of assignments. Each stored email is resolved to a destination user
        /// id. Users not found are skipped with a warning, so the payload may name fewer assignees
        /// than the source.
        /// </summary>
        private PlannerAssignments Assignments(List<TeamPlanAssignment> srcAssignments, IDictionary<string, UserGroupDetailed> destAllUsers)
        {
            PlannerAssignments plannerAssignments = new PlannerAssignments();
            plannerAssignments.AdditionalData = new Dictionary<string, object>();

            // The source list is enumerated without a null check, so callers must pass a list.
            foreach (TeamPlanAssignment srcAssignment in srcAssignments)
            {
                string email = srcAssignment.AssignedToEmail;
                string userId = TeamsUserResolver.ResolveUserIdByEmail(configuration, email, destAllUsers, true);
                if (string.IsNullOrEmpty(userId))
                {
                    Logger.Warn("Can't import assignment {0} as users does not exist in destination tenant", email);
                    continue;
                }
                // Keys are destination user ids added with Add, so two assignments that resolve to
                // the same id would throw. The single-space OrderHint is sent as given.
                plannerAssignments.AdditionalData.Add(userId, new PlannerAssignment { OdataType = "microsoft.graph.plannerAssignment", OrderHint = " " });
            }

            return plannerAssignments;
        }

        /// <summary>
        /// Export conversion of task references. The Graph key, which is the reference URL, becomes
        /// Url, and alias, type and preview priority are copied. The result is ordered by
        /// descending ordinal PreviewPriority, and empty input gives an empty list.
        /// </summary>
        private List<TeamPlanReference> References(PlannerExternalReferences srcPlannerExternalReferences)
        {
            List<TeamPlanReference> references = new List<TeamPlanReference>();
            if (srcPlannerExternalReferences == null || !srcPlannerExternalReferences.AdditionalData.Any())
            {
                return references;
            }

            // PlannerReferences keeps only JSON-element entries, and entries that deserialize to
            // null are skipped below.
            foreach (KeyValuePair<string, Microsoft.Graph.Models.PlannerExternalReference> referenceData in PlannerReferences(srcPlannerExternalReferences.AdditionalData))
            {
                if (referenceData.Value != null)
                {
                    TeamPlanReference reference = new TeamPlanReference
                    {
                        Alias = referenceData.Value.Alias,
                        Type = referenceData.Value.Type,
                        Url = referenceData.Key,
                        PreviewPriority = referenceData.Value.PreviewPriority
                    };
                    references.Add(reference);
                }
            }
            references = references.OrderByDescending(to => to.PreviewPriority, StringComparer.Ordinal).ToList();
            return references;
        }

        /// <summary>
        /// Turns a Graph references dictionary into typed references keyed by URL. Only JsonElement
        /// values are deserialized, with case-insensitive names. Other value types are left out.
        /// </summary>
        public static Dictionary<string, Microsoft.Graph.Models.PlannerExternalReference> PlannerReferences(IDictionary<string, object> srcReferences)
        {
            Dictionary<string, PlannerExternalReference> plannerReferences = new Dictionary<string, Microsoft.Graph.Models.PlannerExternalReference>();
            foreach (KeyValuePair<string, object> referenceData in srcReferences)
            {
                if (referenceData.Value is JsonElement jsonElement)
                {
                    var plannerReference = JsonSerializer.Deserialize<PlannerExternalReference>(jsonElement.GetRawText(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                    plannerReferences.Add(referenceData.Key, plannerReference);
                }
            }
            return plannerReferences;
        }

        /// <summary>
        /// Generates Task References from the reference data.
        /// </summary>
        private PlannerExternalReferences References(List<TeamPlanReference> srcReferences)
        {
            // Import conversion of references. The result always has a dictionary, so an empty or
            // null source yields an empty references object.
            PlannerExternalReferences references = new PlannerExternalReferences();
            references.AdditionalData = new Dictionary<string, object>();
            if (srcReferences == null || !srcReferences.Any())
            {
                return references;
            }
            // References are processed in descending ordinal PreviewPriority order, so when two
            // reduce to the same key, the one with the higher priority is kept.
            foreach (TeamPlanReference srcReference in srcReferences.OrderByDescending(to => to.PreviewPriority, StringComparer.Ordinal))
            {
                if (string.IsNullOrEmpty(srcReference.Url))
                {
                    continue;
                }

                // Remove any special characters for searching CC and replace with real characters.
                string url = srcReference.Url.Split('?')[0].ToLower();
                // Example: "Docs%20A/x.docx?web=1" becomes "docs%20a/x.docx" after the query is
                // cut off and the text lowercased, and decodes to "docs a/x.docx".
                string decodedUrl = HttpUtility.UrlDecode(url);
                // Three spellings of the same address are tried, because the migrated document
                // record may hold any of them.
                List<string> urls = new List<string> { url, StringUtil.ApplyCustomConversions(url, charsToReplace), decodedUrl };
                // A reference is carried over only if the alias and one of the URL forms find a
                // document already migrated for this session user. References to anything else are
                // dropped.
                if (InternalDocumentRecord.TryFindExistingMigratedDocumentByNameAndBaseOriginalLocation(configuration, sessionUserId, srcReference.Alias, urls) == null)
                    continue;

                // The stored key is the stripped, lowercased URL, not the decoded one. When two
                // source references reduce to the same key, only the first is kept.
                if (references.AdditionalData.ContainsKey(url))
                    continue;

                // PreviewPriority gets a trailing space added when it does not already end with
                // one, so the value sent always ends in a space.
                references.AdditionalData.Add(url, new PlannerExternalReference
                {
                    OdataType = "microsoft.graph.plannerExternalReference",
                    Alias = srcReference.Alias,
                    PreviewPriority = srcReference.PreviewPriority.EndsWith(" ") ? srcReference.PreviewPriority : srcReference.PreviewPriority + " ",
                    Type = srcReference.Type
                });
            }

            return references;
        }

        /// <summary>
        /// Returns a string of spaces whose length equals the argument, with at least one space.
        /// Example: 3 gives three spaces, while 1, 0 or a negative value give one space. Longer
        /// strings sort higher under ordinal comparison, which is what the checklist countdown
        /// relies on.
        /// </summary>
        private string CalculateOrderHint(int assignment)
        {
            string orderHint = " ";
            for (int i = 1; i < assignment; i++)
            {
                orderHint += " ";
            }

            return orderHint;
        }
    }
}
