/*
 * Models one plan task with its dates, categories, assignments, checklist and references, kept as
 * plain get/set properties over private fields. Matching is split in two. Equals checks the
 * summary fields: categories, start and due dates, percent complete, title and priority.
 * DetailsEquals checks the checklist, description, preview type and references, so a caller can
 * compare each group on its own. ToString renders the whole object as JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Core.InternalObjects.TeamPlanner
{
    public class InternalTeamPlanTask : InternalBase
    {
        private TeamPlanAppliedCategories _appliedCategories = new TeamPlanAppliedCategories();
        private string _assigneePriority;
        private string _bucketId;
        private string _completedById;
        private string _completedByEmail;
        private string _conversationThreadId;
        private string _createdById;
        private string _createdByEmail;
        /// <summary>
        /// The four dates start at DateTimeUtility.EpochTime rather than default(DateTimeOffset),
        /// so a date that was never set holds that shared value.
        /// </summary>
        private DateTimeOffset _startDateTime = mireza.Common.DateTimeUtility.EpochTime;
        private DateTimeOffset _completedDateTime = mireza.Common.DateTimeUtility.EpochTime;
        private DateTimeOffset _createdDateTime = mireza.Common.DateTimeUtility.EpochTime;
        private DateTimeOffset _dueDateTime = mireza.Common.DateTimeUtility.EpochTime;
        private string _id;
        private int _percentComplete;
        private string _planId;
        private string _title;
        private string _description;
        private int _previewType;
        private int _priority;
        /// <summary>
        /// The collections start empty, so DetailsEquals can sort and compare Checklist and Refs on
        /// a newly built task without a null check.
        /// </summary>
        private List<TeamPlanAssignment> _assignments = new List<TeamPlanAssignment>();
        private List<TeamPlanChecklistItem> _checklist = new List<TeamPlanChecklistItem>();
        private List<TeamPlanReference> _refs = new List<TeamPlanReference>();

        public InternalTeamPlanTask(Configuration configuration, string userId) : base(configuration, userId, null)
        {
        }

        public InternalTeamPlanTask()
        {
        }

        [mireza.Common.PrimaryKey(true)]
        public override string Id { get => _id; set => _id = value; }
        public TeamPlanAppliedCategories AppliedCategories { get => _appliedCategories; set => _appliedCategories = value; }
        public string AssigneePriority { get => _assigneePriority; set => _assigneePriority = value; }
        public string BucketId { get => _bucketId; set => _bucketId = value; }
        public string CompletedById { get => _completedById; set => _completedById = value; }
        public string CompletedByEmail { get => _completedByEmail; set => _completedByEmail = value; }
        public string ConversationThreadId { get => _conversationThreadId; set => _conversationThreadId = value; }
        public string CreatedById { get => _createdById; set => _createdById = value; }
        public string CreatedByEmail { get => _createdByEmail; set => _createdByEmail = value; }
        public DateTimeOffset StartDateTime { get => _startDateTime; set => _startDateTime = value; }
        public DateTimeOffset CompletedDateTime { get => _completedDateTime; set => _completedDateTime = value; }
        public DateTimeOffset CreatedDateTime { get => _createdDateTime; set => _createdDateTime = value; }
        public DateTimeOffset DueDateTime { get => _dueDateTime; set => _dueDateTime = value; }
        public int PercentComplete { get => _percentComplete; set => _percentComplete = value; }
        public string PlanId { get => _planId; set => _planId = value; }
        public string Title { get => _title; set => _title = value; }
        public string Description { get => _description; set => _description = value; }
        public int PreviewType { get => _previewType; set => _previewType = value; }
        public int Priority { get => _priority; set => _priority = value; }

        public List<TeamPlanAssignment> Assignments { get => _assignments; set => _assignments = value; }

        public List<TeamPlanChecklistItem> Checklist { get => _checklist; set => _checklist = value; }
        public List<TeamPlanReference> Refs { get => _refs; set => _refs = value; }

        /// <summary>
        /// Serializes every public property, including the lists and the nested category map, so
        /// the text grows with the checklist and references.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Requires the same runtime type, so a subclass instance never equals a base instance. Id,
        /// PlanId, BucketId, creator and completion details, assignments, checklist and references
        /// do not affect the result. DateTimeOffset == compares instants, so 10:00 +00:00 equals
        /// 12:00 +02:00. Title ignores case, so "Plan" equals "PLAN".
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || !GetType().Equals(obj.GetType()))
            {
                return false;
            }
            else
            {
                // AppliedCategories is dereferenced directly, so it must be non-null on this
                // instance.
                var o = ((InternalTeamPlanTask)obj);
                return
                    AppliedCategories.Equals(o.AppliedCategories) &&
                    DueDateTime == o.DueDateTime &&
                    PercentComplete == o.PercentComplete &&
                    StartDateTime == o.StartDateTime &&
                    String.Equals(Title, o.Title, StringComparison.InvariantCultureIgnoreCase) &&
                    Priority == o.Priority;
            }
        }

        /// <summary>
        /// Both lists are sorted before SequenceEqual, so list order is ignored. Checklists [B, A]
        /// and [A, B] match when each pair has the same IsChecked and the same Title ignoring case.
        /// Refs pair up by Alias and match on Alias and Type, ignoring Url and PreviewPriority. The
        /// argument must be non-null.
        /// </summary>
        public bool DetailsEquals(InternalTeamPlanTask o)
        {
            return
                Checklist.OrderBy(x => x.Title).SequenceEqual(o.Checklist.OrderBy(x => x.Title)) &&
                String.Equals(Description, o.Description, StringComparison.InvariantCultureIgnoreCase) &&
                PreviewType == o.PreviewType &&
                Refs.OrderBy(x => x.Alias).SequenceEqual(o.Refs.OrderBy(x => x.Alias));
        }
    }
}
