/*
 * Holds one site's title, summary, URI and categories, together with the ACL URI and ACL item list
 * that IContainsAcls uses. It has no logic of its own. The constructor without a user passes a
 * null user id to the base class. Every string starts empty and both lists start empty rather than
 * null.
 */
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    public class InternalSite : InternalBase, IContainsAcls
    {
        private string _title = string.Empty;
        private string _summary = string.Empty;
        private string _uri = string.Empty;
        private string _aclUri = string.Empty;
        /// <summary>
        /// Each instance gets its own list, so callers can add to AclList and Categories without
        /// first checking for null.
        /// </summary>
        private List<AclItem> _aclList = new List<AclItem>();
        private List<string> _categories = new List<string>();

        /// <summary>
        /// Constructor.
        /// </summary>
        public InternalSite(Configuration configuration, string userId) : base(configuration, userId)
        {
        }

        /// <summary>
        /// Used when the site is not tied to a user; the base class receives null as the user id.
        /// </summary>
        public InternalSite(Configuration configuration) : base(configuration, null)
        {
        }

        /// <summary>
        /// Title of a site.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
            }
        }

        /// <summary>
        /// Description
        /// </summary>
        public string Summary
        {
            get { return _summary; }
            set
            {
                _summary = value;
            }
        }


        /// <summary>
        /// Collection identifier
        /// </summary>
        public string Uri
        {
            get { return _uri; }
            set
            {
                _uri = value;
            }
        }

        /// <summary>
        /// Holder for the ACL URL.
        /// </summary>
        public string AclUri
        {
            get { return _aclUri; }
            set
            {
                _aclUri = value;
            }
        }

        /// <summary>
        /// Holder for the ACL list.
        /// </summary>
        public List<AclItem> AclList
        {
            // Returns the stored list itself, so items a caller adds or removes change this site's
            // ACLs directly.
            get { return _aclList; }
            set
            {
                // Replaces the list reference outright. Null is accepted here, and the getter then
                // returns null.
                _aclList = value;
            }
        }

        /// <summary>
        /// Holds the categories.
        /// </summary>
        public List<string> Categories
        {
            get { return _categories; }
            set
            {
                _categories = value;
            }
        }
    }
}
