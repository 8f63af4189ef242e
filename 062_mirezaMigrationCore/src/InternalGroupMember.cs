/*
 * Records that one member belongs to a group, on behalf of the given user; the member is itself a
 * group when IsGroup is set. Each instance gets a new GUID Id. Building two objects for the same
 * membership therefore yields two distinct ids.
 */
using mireza.Common;
using System;

namespace mireza.Migration.Core
{
    public class InternalGroupMember : InternalBase
    {
        string groupId;
        string groupName;
        string memberId;
        bool isGroup;

        public string GroupId { get { return groupId; } set { groupId = value; } }
        public string GroupName { get { return groupName; } set { groupName = value; } }
        public string MemberId { get { return memberId; } set { memberId = value; } }
        public bool IsGroup { get { return isGroup; } set { isGroup = value; } }

        /// <summary>False until the membership has been imported.</summary>
        public bool IsComplete { get; set; }

        public InternalGroupMember(Configuration configuration, string userId) : base(configuration, userId)
        {
            this.Id = System.Guid.NewGuid().ToString();
        }



    }
}
