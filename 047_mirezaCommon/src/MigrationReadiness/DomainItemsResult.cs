/*
 * Holds the items gathered for one domain. These are a set of user names, a map from each group
 * key to its member set, and a member count that is stored separately. ToString gives a one-line
 * text summary of all three.
 */
using System.Collections.Generic;

namespace mireza.Common.MigrationReadiness
{
    public class DomainItemsResult
    {
        private string _Domain;
        private HashSet<string> _Users;
        private Dictionary<string, HashSet<string>> _Groups;
        private long _GroupMembersCount;

        /// <summary>
        /// Both constructors create an empty Groups map but leave Users null until it is assigned.
        /// </summary>
        public DomainItemsResult()
        {
            Groups = new Dictionary<string, HashSet<string>>();
        }

        public DomainItemsResult(string domain)
        {
            Domain = domain;
            Groups = new Dictionary<string, HashSet<string>>();
        }

        public string Domain
        {
            get { return _Domain; }
            set { _Domain = value; }
        }

        public HashSet<string> Users
        {
            get { return _Users; }
            set { _Users = value; }
        }

        public Dictionary<string, HashSet<string>> Groups
        {
            get { return _Groups; }
            set { _Groups = value; }
        }

        /// <summary>
        /// Kept apart from Groups. Nothing here recomputes it from the member sets, so callers must
        /// keep it in step.
        /// </summary>
        public long GroupMembersCount
        {
            get { return _GroupMembersCount; }
            set { _GroupMembersCount = value; }
        }

        /// <summary>
        /// A null Users or Groups prints as empty quotes instead of throwing, because of the
        /// null-conditional Count.
        /// </summary>
        public override string ToString()
        {
            return $"Domain: '{Domain}' Users: '{Users?.Count}' Groups: '{Groups?.Count}' GroupMembers: '{GroupMembersCount}'";
        }
    }
}
