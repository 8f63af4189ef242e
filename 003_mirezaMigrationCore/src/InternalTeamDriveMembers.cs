/*
 * Collects user, role and scope entries for one user id and stores them through the base class.
 * The whole list is marked as long text, and Save calls the base overload with false.
 */
using System.Collections.Generic;
using mireza.Common;
using NLog;

namespace mireza.Migration.Core
{
    public class InternalTeamDriveMembers : InternalBase
    {
        /// <summary>
        /// Starts as an empty list so that AddMember works on a new instance.
        /// </summary>
        private List<Member> _members = new List<Member>();

        public InternalTeamDriveMembers(Configuration configuration, string userId) : base(configuration, userId)
        {
        }

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();


        [LongText(true)]
        public List<Member> Members
        {
            get { return _members; }
            set
            {
                _members = value;
            }
        }


        /// <summary>
        /// Appends to the list without checking for duplicates. Calling it twice with the same user
        /// gives two entries.
        /// </summary>
        public void AddMember(string user, string role, string scope)
        {
            Members.Add(new Member
            {
                User = user,
                Role = role,
                Scope = scope
            });
        }

        public override bool Save()
        {
            return Save(false);
        }

        /// <summary>
        /// Each entry holds a user, a role and a scope, all left null until set.
        /// </summary>
        public class Member
        {
            private string _user;
            private string _role;
            private string _scope;

            public string User
            {
                get { return _user; }
                set { _user = value; }
            }

            public string Role
            {
                get { return _role; }
                set { _role = value; }
            }

            public string Scope
            {
                get { return _scope; }
                set { _scope = value; }
            }
        }
    }
}
