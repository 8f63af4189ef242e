/*
 * Describes a directory group and its members as plain data. Each class bases equality and hashing
 * on one id, Id or MemberId, compared case-insensitively under the invariant culture. Because of
 * this, groups and members can be deduplicated in hash sets or used as dictionary keys no matter
 * how the id is cased. A group carries its members in Members, and each member points back through
 * GroupId. Aliases and Members stay null until they are assigned.
 */
using System;
using System.Collections.Generic;
using mireza.Common;

namespace mireza.Migration.Core
{
    public class InternalSystemGroup : IEquatable<InternalSystemGroup>
    {
        private string _id;
        private string _importId;
        private string _name;
        private string _description;
        private string _email;
        private IList<string> _aliases;
        /// <summary>
        /// Both the export and the import user type default to Group until a caller changes them.
        /// </summary>
        private UserType _exportUserType = UserType.Group;
        private UserType _importUserType = UserType.Group;
        private GroupPermissionLevel _emailPermission;
        /// <summary>
        /// Unlike the list fields in the other item classes, this one is not initialized, so the
        /// Members getter returns null on a new group.
        /// </summary>
        private List<InternalSystemGroupMember> _members;

        public InternalSystemGroup()
        {
        }

        public String Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public String ImportId
        {
            get { return _importId; }
            set { _importId = value; }
        }

        public String Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public String Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public String Email
        {
            get { return _email; }
            set { _email = value; }
        }

        public IList<string> Aliases
        {
            get { return _aliases; }
            set
            {
                _aliases = value;
            }
        }

        public UserType ExportUserType
        {
            get { return _exportUserType; }
            set { _exportUserType = value; }
        }

        public UserType ImportUserType
        {
            get { return _importUserType; }
            set { _importUserType = value; }
        }

        public GroupPermissionLevel EmailPermission
        {
            get { return _emailPermission; }
            set { _emailPermission = value; }
        }

        public List<InternalSystemGroupMember> Members
        {
            get { return _members; }
            set
            {
                _members = value;
            }
        }

        public override string ToString()
        {
            // For example, Name "Sales" with Id "g1" gives "Group: Sales (g1) - " followed by the
            // name of the EmailPermission value.
            return $"Group: {Name} ({Id}) - {EmailPermission}";
        }
        public override int GetHashCode()
        {
            // A null Id hashes to 0. "ABC" and "abc" get the same hash, which keeps this
            // consistent with the case-insensitive Equals.
            return Id == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(Id);
        }
        public override bool Equals(Object obj)
        {
            // Throws when either Id is null. GetHashCode matches this case-insensitive comparison
            // of Id.
            return obj is InternalSystemGroup && ((InternalSystemGroup)obj).Id.Equals(Id, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Called by IEquatable-aware collections such as List.Contains. It compares Id the same
        /// way as the object overload.
        /// </summary>
        public bool Equals(InternalSystemGroup member)
        {
            return member.Id.Equals(Id, StringComparison.InvariantCultureIgnoreCase);
        }
    }

    /// <summary>
    /// Compares by MemberId only. The same member listed in two different groups therefore counts
    /// as equal.
    /// </summary>
    public class InternalSystemGroupMember : IEquatable<InternalSystemGroupMember>
    {
        private string _groupId;
        private string _memberId;
        private String _memberType;
        private bool _directMember;
        private string _memberStatus;

        public InternalSystemGroupMember()
        {
        }

        public String GroupId
        {
            get { return _groupId; }
            set { _groupId = value; }
        }
        public String MemberId
        {
            get { return _memberId; }
            set { _memberId = value; }
        }

        public String MemberType
        {
            get { return _memberType; }
            set { _memberType = value; }
        }

        public bool DirectMember
        {
            get { return _directMember; }
            set { _directMember = value; }
        }

        public string MemberStatus
        {
            get { return _memberStatus; }
            set { _memberStatus = value; }
        }
        
        public override bool Equals(Object obj)
        {
            // GroupId, MemberType, DirectMember and MemberStatus play no part in the comparison.
            return obj is InternalSystemGroupMember && ((InternalSystemGroupMember)obj).MemberId.Equals(this.MemberId, StringComparison.InvariantCultureIgnoreCase);
        }

        public bool Equals(InternalSystemGroupMember member)
        {
            // This typed overload returns false when either MemberId is null. Two members that
            // both have null ids are therefore not equal here, even though both hash to 0.
            if (this.MemberId == null || member.MemberId == null)
            {
                return false;
            }
            return member.MemberId.Equals(this.MemberId, StringComparison.InvariantCultureIgnoreCase);
        }
        public override string ToString()
        {
            return $"Member: {MemberId}/{MemberType}";
        }
        public override int GetHashCode()
        {
            // Case-insensitive hashing keeps keys like "Bob" and "bob" in the same bucket, which
            // matches both Equals overloads.
            return MemberId == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(MemberId);
        }
    }
}
