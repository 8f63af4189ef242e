/*
 * Defines the JSON data shapes for sharing: a share request, sent inside an envelope under the
 * "request" key, that carries link settings, along with logon-user and share-link records. Each
 * JsonProperty attribute fixes the camelCase name used on the wire, independent of the C# property
 * name.
 */
using System;
using Newtonsoft.Json;

internal sealed class ShareModels
{
    public sealed class ShareRequest
    {
        [JsonProperty("createLink")]
        public Boolean CreateLink { get; set; }

        [JsonProperty("peoplePickerInput")]
        public string PeoplePickerInput { get; set; }

        [JsonProperty("settings")]
        public ShareLinkSettings Settings { get; set; }
    }

    public sealed class ShareLinkSettings
    {
        [JsonProperty("allowAnonymousAccess")]
        public Boolean AllowAnonymousAccess { get; set; }

        [JsonProperty("expiration")]
        public DateTime? Expiration { get; set; }

        [JsonProperty("linkKind")]
        public int LinkKind { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("role")]
        public int Role { get; set; }

        [JsonProperty("restrictShareMembership")]
        public Boolean RestrictShareMembership { get; set; }

        [JsonProperty("updatePassword")]
        public Boolean UpdatePassword { get; set; }

    }

    public sealed class LogonUserInfo
    {
        [JsonProperty("logonName")]
        public string LogonName { get; set; }
    }

    public sealed class ShareLinkInfo
    {
        [JsonProperty("linkKind")]
        public int LinkKind { get; set; }

        /// <summary>
        /// Parsed by Json.NET from the usual GUID string form.
        /// </summary>
        [JsonProperty("shareId")]
        public Guid ShareId { get; set; }

    }

    /// <summary>
    /// Wraps the request so the serialized body has the shape {"request": {...}}.
    /// </summary>
    public sealed class ShareRequestEnvelope
    {
        [JsonProperty("request")]
        public ShareRequest Request { get; set; }
    }
}
