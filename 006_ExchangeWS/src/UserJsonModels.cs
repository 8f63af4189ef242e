/*
 * Holds the shapes that Newtonsoft.Json fills from a JSON user record and writes back out.
 * Deserialization starts at UserEnvelope, whose "d" member yields a SiteUser. SiteUser carries its
 * own metadata, a link to its groups, plain user fields and a nested UserIdentifier. No class here
 * has logic or shares state, and each class only stores values.
 */
using System;

internal sealed class UserJsonModels
{
    /// <summary>
    /// Receives the "__metadata" object of SiteUser (id, uri and type); UserIdentifier's
    /// "__metadata" uses the smaller TypeMetadata, which has only type.
    /// </summary>
    internal sealed class EntityMetadata
    {
        private string id;
        private string uri;
        private string type;

        /// <summary>
        /// The properties are internal, and Json.NET reads or writes non-public members only when
        /// they carry JsonProperty, so removing an attribute silently drops that field.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute(@"id")]
        internal string Id { get => id; set => id = value; }
        [Newtonsoft.Json.JsonPropertyAttribute(@"uri")]
        internal string Uri { get => uri; set => uri = value; }
        [Newtonsoft.Json.JsonPropertyAttribute(@"type")]
        internal string Type { get => type; set => type = value; }
    }

    internal sealed class UserEnvelope
    {
        private SiteUser data;

        /// <summary>
        /// The payload wraps the user under the single key "d", so deserialize into UserEnvelope. A
        /// SiteUser target would match no top-level key and keep all defaults.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute(@"d")]
        internal SiteUser Data { get => data; set => data = value; }
    }

    internal sealed class UserIdentifier
    {
        private TypeMetadata metadata;
        private string nameId;
        private string nameIdIssuer;

        [Newtonsoft.Json.JsonPropertyAttribute(@"__metadata")]
        internal TypeMetadata Metadata { get => metadata; set => metadata = value; }
        [Newtonsoft.Json.JsonPropertyAttribute(@"NameId")]
        internal string NameId { get => nameId; set => nameId = value; }
        [Newtonsoft.Json.JsonPropertyAttribute(@"NameIdIssuer")]
        internal string NameIdIssuer { get => nameIdIssuer; set => nameIdIssuer = value; }
    }

    internal sealed class TypeMetadata
    {
        private string type;

        [Newtonsoft.Json.JsonPropertyAttribute(@"type")]
        internal string Type { get => type; set => type = value; }
    }

    internal sealed class DeferredUri
    {
        private string uri;

        [Newtonsoft.Json.JsonPropertyAttribute(@"uri")]
        internal string Uri { get => uri; set => uri = value; }
    }

    internal sealed class SiteUser
    {
        private EntityMetadata metadata;
        private GroupsReference groups;
        /// <summary>
        /// Value fields fall back to 0 or false when their key is absent, so a missing Id cannot be
        /// told apart from 0.
        /// </summary>
        private int id;
        private bool isHiddenInUI;
        private string loginName;
        private string title;
        /// <summary>
        /// Kept as the raw number from the JSON; no enum mapping is applied here.
        /// </summary>
        private int principalType;
        private string email;
        private bool isShareByEmailGuestUser;
        private bool isSiteAdmin;
        private UserIdentifier userId;

        [Newtonsoft.Json.JsonPropertyAttribute(@"__metadata")]
        internal EntityMetadata Metadata { get => metadata; set => metadata = value; }
        [Newtonsoft.Json.JsonPropertyAttribute(@"Groups")]
        internal GroupsReference Groups { get => groups; set => groups = value; }
        [Newtonsoft.Json.JsonPropertyAttribute(@"Id")]
        internal int Id { get => id; set => id = value; }
        [Newtonsoft.Json.JsonPropertyAttribute(@"IsHiddenInUI")]
        internal bool IsHiddenInUI { get => isHiddenInUI; set => isHiddenInUI = value; }
        [Newtonsoft.Json.JsonPropertyAttribute(@"LoginName")]
        internal string LoginName { get => loginName; set => loginName = value; }
        [Newtonsoft.Json.JsonPropertyAttribute(@"Title")]
        internal string Title { get => title; set => title = value; }
        [Newtonsoft.Json.JsonPropertyAttribute(@"PrincipalType")]
        internal int PrincipalType { get => principalType; set => principalType = value; }
        [Newtonsoft.Json.JsonPropertyAttribute(@"Email")]
        internal string Email { get => email; set => email = value; }
        [Newtonsoft.Json.JsonPropertyAttribute(@"IsShareByEmailGuestUser")]
        internal bool IsShareByEmailGuestUser { get => isShareByEmailGuestUser; set => isShareByEmailGuestUser = value; }
        [Newtonsoft.Json.JsonPropertyAttribute(@"IsSiteAdmin")]
        internal bool IsSiteAdmin { get => isSiteAdmin; set => isSiteAdmin = value; }
        [Newtonsoft.Json.JsonPropertyAttribute(@"UserId")]
        internal UserIdentifier UserId { get => userId; set => userId = value; }
    }

    /// <summary>
    /// Groups arrive unexpanded: only the uri under "__deferred" is kept, with no group entries.
    /// </summary>
    internal sealed class GroupsReference
    {
        private DeferredUri deferred;

        [Newtonsoft.Json.JsonPropertyAttribute(@"__deferred")]
        internal DeferredUri Deferred { get => deferred; set => deferred = value; }
    }
}
