/*
 * Data classes that Newtonsoft.Json fills from a group-list response in the OData verbose JSON
 * layout. Data holds the root "d" object, D holds the "results" array and the "__next" paging
 * link, and each Result describes one group. Owner and Users wrap "__deferred" objects, which
 * carry only a uri for a related resource rather than its content. Every property is a plain
 * get/set over a private field. The JsonProperty attributes bind the exact JSON names, so renaming
 * a C# property does not change the mapping.
 */
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Acts only as an enclosing scope for the nested model classes and has no members of its own.
    /// </summary>
    public class OneDriveGroupCollection
    {
        /// <summary>
        /// Body of the "d" wrapper. Results stays null, not empty, when the JSON has no "results"
        /// member.
        /// </summary>
        public class D
        {
            private List<Result> results;
            private string next;

            [Newtonsoft.Json.JsonProperty("results")]
            public List<Result> Results
            {
                get { return results; }
                set { results = value; }
            }

            /// <summary>
            /// Maps the "__next" member, the continuation link of the verbose layout; when the
            /// response omits it, the property stays null.
            /// </summary>
            [Newtonsoft.Json.JsonProperty("__next")]
            public string Next
            {
                get { return next; }
                set { next = value; }
            }
        }

        /// <summary>
        /// Root type to deserialize into; the payload's top-level "d" object lands in D.
        /// </summary>
        public class Data
        {
            private D d;

            [Newtonsoft.Json.JsonProperty("d")]
            public D D
            {
                get { return d; }
                set { d = value; }
            }
        }

        /// <summary>
        /// Holds the uri of a deferred resource; Owner refers to this type.
        /// </summary>
        public class Deferred
        {
            private string uri;

            [Newtonsoft.Json.JsonProperty("uri")]
            public string Uri
            {
                get { return uri; }
                set { uri = value; }
            }
        }

        /// <summary>
        /// Same shape as Deferred; Users refers to this type.
        /// </summary>
        public class Deferred2
        {
            private string uri;

            [Newtonsoft.Json.JsonProperty("uri")]
            public string Uri
            {
                get { return uri; }
                set { uri = value; }
            }
        }

        /// <summary>
        /// Maps "__metadata", the per-entry block of the verbose layout that holds the entry's id,
        /// its own uri and its type name.
        /// </summary>
        public class Metadata
        {
            private string id;
            private string uri;
            private string type;

            [Newtonsoft.Json.JsonProperty("id")]
            public string Id
            {
                get { return id; }
                set { id = value; }
            }

            [Newtonsoft.Json.JsonProperty("uri")]
            public string Uri
            {
                get { return uri; }
                set { uri = value; }
            }

            [Newtonsoft.Json.JsonProperty("type")]
            public string Type
            {
                get { return type; }
                set { type = value; }
            }
        }

        public class Owner
        {
            private Deferred deferred;

            [Newtonsoft.Json.JsonProperty("__deferred")]
            public Deferred Deferred
            {
                get { return deferred; }
                set { deferred = value; }
            }
        }

        /// <summary>
        /// One group entry. Id, PrincipalType and the flags are value types, so a member missing
        /// from the JSON leaves 0 or false rather than null, and an explicit JSON null for them
        /// makes Newtonsoft throw.
        /// </summary>
        public class Result
        {
            private Metadata metadata;
            private Owner owner;
            private Users users;
            private int id;
            private bool isHiddenInUI;
            private string loginName;
            private string title;
            private int principalType;
            private bool allowMembersEditMembership;
            private bool allowRequestToJoinLeave;
            private bool autoAcceptRequestToJoinLeave;
            private string description;
            private bool onlyAllowMembersViewMembership;
            private string ownerTitle;
            /// <summary>
            /// Typed as object so that any JSON value (null, string, number or nested object) is
            /// stored without a type mismatch; nested objects arrive as Newtonsoft token objects.
            /// </summary>
            private object requestToJoinLeaveEmailSetting;

            [Newtonsoft.Json.JsonProperty("__metadata")]
            public Metadata Metadata
            {
                get { return metadata; }
                set { metadata = value; }
            }

            /// <summary>
            /// Holds only the deferred link. If the JSON carries the owner's own fields instead of
            /// a "__deferred" object, those fields are ignored and Deferred stays null.
            /// </summary>
            [Newtonsoft.Json.JsonProperty("Owner")]
            public Owner Owner
            {
                get { return owner; }
                set { owner = value; }
            }

            /// <summary>
            /// Like Owner, it holds only the deferred link to the group's users, not the users
            /// themselves.
            /// </summary>
            [Newtonsoft.Json.JsonProperty("Users")]
            public Users Users
            {
                get { return users; }
                set { users = value; }
            }

            [Newtonsoft.Json.JsonProperty("Id")]
            public int Id
            {
                get { return id; }
                set { id = value; }
            }

            [Newtonsoft.Json.JsonProperty("IsHiddenInUI")]
            public bool IsHiddenInUI
            {
                get { return isHiddenInUI; }
                set { isHiddenInUI = value; }
            }

            [Newtonsoft.Json.JsonProperty("LoginName")]
            public string LoginName
            {
                get { return loginName; }
                set { loginName = value; }
            }

            [Newtonsoft.Json.JsonProperty("Title")]
            public string Title
            {
                get { return title; }
                set { title = value; }
            }

            [Newtonsoft.Json.JsonProperty("PrincipalType")]
            public int PrincipalType
            {
                get { return principalType; }
                set { principalType = value; }
            }

            [Newtonsoft.Json.JsonProperty("AllowMembersEditMembership")]
            public bool AllowMembersEditMembership
            {
                get { return allowMembersEditMembership; }
                set { allowMembersEditMembership = value; }
            }

            [Newtonsoft.Json.JsonProperty("AllowRequestToJoinLeave")]
            public bool AllowRequestToJoinLeave
            {
                get { return allowRequestToJoinLeave; }
                set { allowRequestToJoinLeave = value; }
            }

            [Newtonsoft.Json.JsonProperty("AutoAcceptRequestToJoinLeave")]
            public bool AutoAcceptRequestToJoinLeave
            {
                get { return autoAcceptRequestToJoinLeave; }
                set { autoAcceptRequestToJoinLeave = value; }
            }

            [Newtonsoft.Json.JsonProperty("Description")]
            public string Description
            {
                get { return description; }
                set { description = value; }
            }

            [Newtonsoft.Json.JsonProperty("OnlyAllowMembersViewMembership")]
            public bool OnlyAllowMembersViewMembership
            {
                get { return onlyAllowMembersViewMembership; }
                set { onlyAllowMembersViewMembership = value; }
            }

            [Newtonsoft.Json.JsonProperty("OwnerTitle")]
            public string OwnerTitle
            {
                get { return ownerTitle; }
                set { ownerTitle = value; }
            }

            [Newtonsoft.Json.JsonProperty("RequestToJoinLeaveEmailSetting")]
            public object RequestToJoinLeaveEmailSetting
            {
                get { return requestToJoinLeaveEmailSetting; }
                set { requestToJoinLeaveEmailSetting = value; }
            }
        }

        /// <summary>
        /// Wrapper for the users link, with the same single-member layout as Owner.
        /// </summary>
        public class Users
        {
            private Deferred2 deferred;

            [Newtonsoft.Json.JsonProperty("__deferred")]
            public Deferred2 Deferred
            {
                get { return deferred; }
                set { deferred = value; }
            }
        }
    }
}
