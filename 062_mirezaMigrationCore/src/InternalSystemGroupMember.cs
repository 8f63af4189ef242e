/*
 * Link between a group and one member, holding the member type, a direct-membership flag and a
 * status string. Both Equals overloads and GetHashCode use only MemberId, compared
 * case-insensitively with the invariant culture. As a result, sets and dictionaries treat two
 * instances with the same MemberId as one member, even when their GroupId, type or status differ.
 */
using System;

namespace mireza.Migration.Core
{
    public class InternalSystemGroupMember : IEquatable<InternalSystemGroupMember>
    {
        /// <summary>MemberType of a group's owner (O365GroupExporterHelper sets it).</summary>
        public const string FIELD_SYSTEM_GROUPMEMBER_MEMBERTYPE_OWNER = "owner";

        public InternalSystemGroupMember()
        {

        }
        private string groupId;
        public string GroupId
        {
            get
            {
                return this.groupId;
            }
            set
            {
                this.groupId = value;
            }
        }
        private string memberId;
        public string MemberId
        {
            get
            {
                return this.memberId;
            }
            set
            {
                this.memberId = value;
            }
        }
        /// <summary>
        /// Free-form string, and the owner constant above is one of the values it holds.
        /// </summary>
        private string memberType;
        public string MemberType
        {
            get
            {
                return this.memberType;
            }
            set
            {
                this.memberType = value;
            }
        }
        private bool directMember;
        public bool DirectMember
        {
            get
            {
                return this.directMember;
            }
            set
            {
                this.directMember = value;
            }
        }
        private string memberStatus;
        public string MemberStatus
        {
            get
            {
                return this.memberStatus;
            }
            set
            {
                this.memberStatus = value;
            }
        }

        /// <summary>
        /// Compares only MemberId, ignoring case. The argument is cast straight to this type before
        /// the comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            return ((InternalSystemGroupMember)obj).MemberId.Equals(this.MemberId, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Returns false when either MemberId is null. So two members that both lack an id are
        /// never equal through this overload, even though both hash to 0.
        /// </summary>
        public bool Equals(InternalSystemGroupMember member)
        {
            if (this.MemberId == null || member.MemberId == null)
            {
                return false;
            }
            // For example, the MemberIds "ABC" and "abc" compare equal, and they also get the same
            // hash.
            return member.MemberId.Equals(this.MemberId, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Hashes the MemberId ignoring case, so members equal by MemberId hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return MemberId == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(MemberId);
        }

        /// <summary>
        /// Produces text such as "MemberId: 42, Type: owner" for logs, where a null field appears
        /// as nothing.
        /// </summary>
        public override string ToString()
        {
            return $"MemberId: {this.MemberId}, Type: {this.MemberType}";
        }
    }
}
