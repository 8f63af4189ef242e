/*
 * Represents a bucket within a team plan, built on InternalBase, with an id, a bucket id, a name
 * and the owning plan's id. ToString gives its Json.NET serialization, and Equals matches buckets
 * by name alone.
 */
using mireza.Common;
using Newtonsoft.Json;
using System;

namespace mireza.Migration.Core.InternalObjects.TeamPlanner
{
    public class InternalTeamPlanBucket : InternalBase
    {
        private string IdValue;

        private string BucketIdValue;

        private string NameValue;

        private string PlanIdValue;

        /// <summary>
        /// Passes configuration and userId to InternalBase, with null as the third argument.
        /// </summary>
        public InternalTeamPlanBucket(Configuration configuration, string userId) : base(configuration, userId, null)
        {
        }

        public InternalTeamPlanBucket()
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

        public string BucketId
        {
            get
            {
                return this.BucketIdValue;
            }
            set
            {
                this.BucketIdValue = value;
            }
        }

        public string Name
        {
            get
            {
                return this.NameValue;
            }
            set
            {
                this.NameValue = value;
            }
        }

        public string PlanId
        {
            get
            {
                return this.PlanIdValue;
            }
            set
            {
                this.PlanIdValue = value;
            }
        }

        public override String ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public override Boolean Equals(object obj)
        {
            // The exact runtime types must match, so an instance of a subclass never equals a
            // plain bucket.
            if (obj == null || !this.GetType().Equals(obj.GetType()))
            {
                return false;
            }

            InternalTeamPlanBucket o = (InternalTeamPlanBucket)obj;
            // Name is the only field compared, ignoring case under the invariant culture. Buckets
            // named "To do" and "TO DO" are equal even when their PlanId or BucketId differ.
            return String.Equals(this.Name, o.Name, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
