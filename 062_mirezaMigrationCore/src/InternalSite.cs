/*
 * Site record built on InternalBase that implements IContainsAcls and holds a title, summary, URI,
 * an ACL URI, a list of ACL entries and a list of category names. The strings start empty and both
 * lists start as empty instances, so callers can add to them without a null check unless a setter
 * has replaced a list with null.
 */
using System;
using System.Collections.Generic;
using mireza.Common;

namespace mireza.Migration.Core
{
    public class InternalSite : InternalBase, IContainsAcls
    {
        /// <summary>
        /// Passes the configuration and the owning user id to InternalBase.
        /// </summary>
        public InternalSite(Configuration configuration, string userId) : base(configuration, userId)
        {

        }

        /// <summary>
        /// Same as the other constructor, but passes a null user id.
        /// </summary>
        public InternalSite(Configuration configuration) : base(configuration, null)
        {

        }

        private string title = string.Empty;
        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        private string summary = string.Empty;
        public string Summary
        {
            get { return summary; }
            set { summary = value; }
        }


        private string uri = string.Empty;
        public  string Uri
        {
            get { return uri; }
            set { uri = value; }
        }

        private string aclUri = string.Empty;
        public string AclUri
        {
            get { return aclUri; }
            set { aclUri = value; }
        }

        /// <summary>
        /// The setter replaces the whole list, so any entries added earlier through the getter are
        /// discarded.
        /// </summary>
        private List<AclItem> aclList = new List<AclItem>();
        public List<AclItem> AclList
        {
            get { return aclList; }
            set { aclList = value; }
        }

        private List<string> categories = new List<string>();
        public List<string> Categories
        {
            get { return categories; }
            set { categories = value; }
        }

    }
}
