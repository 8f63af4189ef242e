/*
 * Represents a team plan record built on InternalBase. It holds an id, group id, title, creation
 * time, channel name, plan details, and lists of bucket and task ids. ToString returns the
 * Json.NET serialization of the object, while Equals treats two plans as the same when their
 * titles match, ignoring case.
 */
using mireza.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core.InternalObjects.TeamPlanner
{
    public class InternalTeamPlan : InternalBase
    {
        private string IdValue;

        /// <summary>
        /// Starts at DateTimeUtility.EpochTime rather than default(DateTimeOffset), so an unset
        /// creation time carries that value.
        /// </summary>
        private DateTimeOffset CreatedDateTimeValue = DateTimeUtility.EpochTime;

        private string GroupIdValue;

        private string TitleValue;

        /// <summary>
        /// The bucket and task id lists start empty, not null, so callers can add to them directly.
        /// The getters return these same list instances.
        /// </summary>
        private List<string> BucketIdsValue = new List<string>();

        private List<string> TaskIdsValue = new List<string>();

        private string ChannelNameValue;

        private PlanDetails DetailsValue;

        /// <summary>
        /// Passes configuration and userId to InternalBase, with null as the third argument.
        /// </summary>
        public InternalTeamPlan(Configuration configuration, string userId) : base(configuration, userId, null)
        {
        }

        public InternalTeamPlan()
        {
        }

        [PrimaryKey(true)]
        public override string Id
        {
            get
            {
                return this.IdValue;
            }
            set
            {
                this.IdValue = value;
            }
        }

        public DateTimeOffset CreatedDateTime
        {
            get
            {
                return this.CreatedDateTimeValue;
            }
            set
            {
                this.CreatedDateTimeValue = value;
            }
        }

        public string GroupId
        {
            get
            {
                return this.GroupIdValue;
            }
            set
            {
                this.GroupIdValue = value;
            }
        }

        public string Title
        {
            get
            {
                return this.TitleValue;
            }
            set
            {
                this.TitleValue = value;
            }
        }

        public List<string> BucketIds
        {
            get
            {
                return this.BucketIdsValue;
            }
            set
            {
                this.BucketIdsValue = value;
            }
        }

        public List<string> TaskIds
        {
            get
            {
                return this.TaskIdsValue;
            }
            set
            {
                this.TaskIdsValue = value;
            }
        }

        public string ChannelName
        {
            get
            {
                return this.ChannelNameValue;
            }
            set
            {
                this.ChannelNameValue = value;
            }
        }

        public PlanDetails Details
        {
            get
            {
                return this.DetailsValue;
            }
            set
            {
                this.DetailsValue = value;
            }
        }

        public override String ToString()
        {
            // Serializes every property Json.NET picks up, including the id lists and Details. The
            // text therefore covers the full record, not just the Title that Equals compares.
            return JsonConvert.SerializeObject(this);
        }

        public override Boolean Equals(object obj)
        {
            // The exact runtime types must match, so an instance of a subclass is never equal to a
            // plain InternalTeamPlan.
            if (obj == null || !this.GetType().Equals(obj.GetType()))
            {
                return false;
            }

            InternalTeamPlan o = (InternalTeamPlan)obj;
            // Only Title is compared, using the invariant culture and ignoring case. Plans titled
            // "Sprint" and "SPRINT" are equal even with different Id, GroupId or TaskIds, and two
            // plans with null titles are also equal.
            return String.Equals(this.Title, o.Title, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
