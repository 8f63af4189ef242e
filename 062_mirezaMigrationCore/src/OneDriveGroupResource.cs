/*
 * Nested classes give Newtonsoft.Json a typed shape for one group payload. Data binds the
 * top-level "d" key to D, and D holds the group's flat fields plus three nested objects. Metadata
 * binds the "__metadata" object's id, uri and type strings. Owner and Users each bind a
 * "__deferred" object that carries only a uri, so those related records arrive as links rather
 * than inline data.
 */
using System;

namespace mireza.Migration.Core
{
    using global::Newtonsoft.Json;

    public class OneDriveGroupResource
    {
        public class D
        {
            [JsonProperty("__metadata")]
            public Metadata Metadata { get; set; }

            [JsonProperty("Owner")]
            public Owner Owner { get; set; }

            [JsonProperty("Users")]
            public Users Users { get; set; }

            /// <summary>
            /// This int and the bools below stay 0 or false when their key is absent from the JSON,
            /// so a missing Id cannot be told apart from an Id of 0.
            /// </summary>
            [JsonProperty("Id")]
            public int Id { get; set; }

            [JsonProperty("IsHiddenInUI")]
            public bool IsHiddenInUI { get; set; }

            [JsonProperty("LoginName")]
            public string LoginName { get; set; }

            [JsonProperty("Title")]
            public string Title { get; set; }

            [JsonProperty("PrincipalType")]
            public int PrincipalType { get; set; }

            [JsonProperty("AllowMembersEditMembership")]
            public bool AllowMembersEditMembership { get; set; }

            [JsonProperty("AllowRequestToJoinLeave")]
            public bool AllowRequestToJoinLeave { get; set; }

            [JsonProperty("AutoAcceptRequestToJoinLeave")]
            public bool AutoAcceptRequestToJoinLeave { get; set; }

            [JsonProperty("Description")]
            public string Description { get; set; }

            [JsonProperty("OnlyAllowMembersViewMembership")]
            public bool OnlyAllowMembersViewMembership { get; set; }

            [JsonProperty("OwnerTitle")]
            public string OwnerTitle { get; set; }

            /// <summary>
            /// Typed as object, so Newtonsoft.Json stores whatever token appears here: a JToken for
            /// an object or array, a primitive for a scalar, and null for JSON null.
            /// </summary>
            [JsonProperty("RequestToJoinLeaveEmailSetting")]
            public object RequestToJoinLeaveEmailSetting { get; set; }
        }

        public class Data
        {
            [JsonProperty("d")]
            public D D { get; set; }
        }

        public class Deferred
        {
            [JsonProperty("uri")]
            public string Uri { get; set; }
        }

        public class Deferred2
        {
            [JsonProperty("uri")]
            public string Uri { get; set; }
        }

        public class Metadata
        {
            [JsonProperty("id")]
            public string Id { get; set; }

            [JsonProperty("uri")]
            public string Uri { get; set; }

            [JsonProperty("type")]
            public string Type { get; set; }
        }

        public class Owner
        {
            [JsonProperty("__deferred")]
            public Deferred Deferred { get; set; }
        }

        public class Users
        {
            [JsonProperty("__deferred")]
            public Deferred2 Deferred { get; set; }
        }
    }
}
