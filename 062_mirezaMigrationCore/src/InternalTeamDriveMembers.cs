/*
 * Stored list of drive members, each one a user, role and scope string. AddMember appends a new
 * Member built from its arguments. It does not check for an existing entry, so adding the same
 * user twice leaves two entries. Members carries LongText(true), and Save overrides the base to
 * call base.Save(false).
 */
using System.Collections.Generic;
using mireza.Common;

namespace mireza.Migration.Core
{
    public class InternalTeamDriveMembers : InternalBase
    {
        /// <summary>
        /// Starts as an empty list, so AddMember works on a fresh instance. Replacing it with null
        /// through the setter would make AddMember throw.
        /// </summary>
        private List<Member> members = new List<Member>();
        public class Member
        {
            public Member()
            {
            }

            string user;
            public string User
            {
                get { return user; }
                set { user = value; }
            }

            string role;
            public string Role
            {
                get { return role; }
                set { role = value; }
            }

            string scope;
            public string Scope
            {
                get { return scope; }
                set { scope = value; }
            }
        }

        public InternalTeamDriveMembers(Configuration configuration, string userId) : base(configuration, userId)
        {
        }

        [LongText(true)]
        public List<Member> Members { get => this.members; set => this.members = value; }


        public void AddMember(string user, string role, string scope)
        {
            // Adds an entry without checking for duplicates or validating the role and scope
            // strings.
            Members.Add(new Member() { User = user, Role = role, Scope = scope });
        }

        /// <summary>
        /// Always passes false to the base Save overload, and what that flag selects is decided by
        /// the base.
        /// </summary>
        public override bool Save()
        {
            return base.Save(false);
        }
    }
}
