/*
 * Gives a typed shape for deserializing a user profile JSON payload with Newtonsoft.Json. Data is
 * the root, and it holds the profile record under a "d" key. Each JsonProperty name must match the
 * JSON key exactly, while the C# property names are free to change. Collections sit under a
 * "results" key with a "__metadata" object beside them, so each collection class pairs a Metadata
 * class with a Results list.
 */
namespace mireza.Migration.Core
{
    using Newtonsoft.Json;

    /// <summary>
    /// OneDrive User Profile for use with JSON.
    /// </summary>
    public class OneDriveUserProfile
    {
        /// <summary>
        /// Metadata for the profile record itself; only this variant also carries id and uri.
        /// </summary>
        public class Metadata
        {
            [JsonProperty("id")]
            public string Id { get; set; }

            [JsonProperty("uri")]
            public string Uri { get; set; }

            [JsonProperty("type")]
            public string Type { get; set; }
        }

        /// <summary>
        /// Metadata2 through Metadata6 share one shape that holds only type. Keeping them separate
        /// lets each parent class change its own metadata without touching the others.
        /// </summary>
        public class Metadata2
        {
            [JsonProperty("type")]
            public string Type { get; set; }
        }

        public class Metadata3
        {
            [JsonProperty("type")]
            public string Type { get; set; }
        }

        public class Metadata4
        {
            [JsonProperty("type")]
            public string Type { get; set; }
        }

        public class Metadata5
        {
            [JsonProperty("type")]
            public string Type { get; set; }
        }

        public class Metadata6
        {
            [JsonProperty("type")]
            public string Type { get; set; }
        }

        /// <summary>
        /// The profile record found under "d". Properties absent from the JSON stay null, and
        /// IsFollowed stays false.
        /// </summary>
        public class D
        {
            [JsonProperty("__metadata")]
            public Metadata Metadata { get; set; }

            [JsonProperty("AccountName")]
            public string AccountName { get; set; }

            [JsonProperty("DirectReports")]
            public DirectReports DirectReports { get; set; }

            [JsonProperty("DisplayName")]
            public string DisplayName { get; set; }

            [JsonProperty("Email")]
            public string Email { get; set; }

            [JsonProperty("ExtendedManagers")]
            public ExtendedManagers ExtendedManagers { get; set; }

            [JsonProperty("ExtendedReports")]
            public ExtendedReports ExtendedReports { get; set; }

            [JsonProperty("IsFollowed")]
            public bool IsFollowed { get; set; }

            /// <summary>
            /// LatestPost, PictureUrl and Title are typed as object, so whatever JSON token
            /// arrives, including null, is kept without a fixed shape and must be checked by type
            /// before use.
            /// </summary>
            [JsonProperty("LatestPost")]
            public object LatestPost { get; set; }

            [JsonProperty("Peers")]
            public Peers Peers { get; set; }

            [JsonProperty("PersonalUrl")]
            public string PersonalUrl { get; set; }

            [JsonProperty("PictureUrl")]
            public object PictureUrl { get; set; }

            [JsonProperty("Title")]
            public object Title { get; set; }

            [JsonProperty("UserProfileProperties")]
            public UserProfileProperties UserProfileProperties { get; set; }

            [JsonProperty("UserUrl")]
            public string UserUrl { get; set; }
        }

        /// <summary>
        /// Root type to deserialize into; for example,
        /// JsonConvert.DeserializeObject&lt;Data&gt;(json).D gives the profile record.
        /// </summary>
        public class Data
        {
            [JsonProperty("d")]
            public D D { get; set; }
        }

        public class DirectReports
        {
            [JsonProperty("__metadata")]
            public Metadata2 Metadata { get; set; }

            /// <summary>
            /// Items are typed as object, so their structure is not checked during deserialization.
            /// </summary>
            [JsonProperty("results")]
            public System.Collections.Generic.IList<object> Results { get; set; }
        }

        public class ExtendedManagers
        {
            [JsonProperty("__metadata")]
            public Metadata3 Metadata { get; set; }

            [JsonProperty("results")]
            public System.Collections.Generic.IList<object> Results { get; set; }
        }

        public class ExtendedReports
        {
            [JsonProperty("__metadata")]
            public Metadata4 Metadata { get; set; }

            /// <summary>
            /// Unlike the other collections, this one expects each result to be a string.
            /// </summary>
            [JsonProperty("results")]
            public System.Collections.Generic.IList<string> Results { get; set; }
        }

        public class Peers
        {
            [JsonProperty("__metadata")]
            public Metadata5 Metadata { get; set; }

            [JsonProperty("results")]
            public System.Collections.Generic.IList<object> Results { get; set; }
        }

        /// <summary>
        /// One entry of UserProfileProperties, a Key paired with its Value. Value is always held as
        /// a string, whatever ValueType says.
        /// </summary>
        public class Result
        {
            [JsonProperty("__metadata")]
            public Metadata6 Metadata { get; set; }

            [JsonProperty("Key")]
            public string Key { get; set; }

            [JsonProperty("Value")]
            public string Value { get; set; }

            [JsonProperty("ValueType")]
            public string ValueType { get; set; }
        }

        /// <summary>
        /// Has no __metadata member, so Newtonsoft.Json ignores any such key in the JSON rather
        /// than mapping it.
        /// </summary>
        public class UserProfileProperties
        {
            [JsonProperty("results")]
            public System.Collections.Generic.IList<Result> Results { get; set; }
        }
    }
}
