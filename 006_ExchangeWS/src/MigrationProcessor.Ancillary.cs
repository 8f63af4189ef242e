/*
 * Classes that Newtonsoft.Json deserializes a SharePoint REST context-info response into.
 * ContextWrapper takes the top-level "d" object, whose GetContextWebInformation holds the form
 * digest, site and web URLs, and supported schema versions. Properties without JsonProperty map by
 * their own names, which is why __metadata and results are spelled as they are.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

internal sealed class SharePointJsonModels
{
    public sealed class WebInformationMetadata
    {
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }
    }

    public sealed class ContextWrapper
    {
        /// <summary>
        /// The "d" key is the wrapper object around the payload in this JSON form.
        /// </summary>
        [JsonProperty(PropertyName = "d")]
        public ContextInfo Context { get; set; }
    }

    public sealed class SchemaVersionMetadata
    {
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }
    }

    public sealed class ContextInfo
    {
        public ContextWebInformation GetContextWebInformation { get; set; }
    }

    public sealed class ContextWebInformation
    {
        public WebInformationMetadata __metadata { get; set; }
        /// <summary>
        /// The form digest lifetime, in seconds, as returned with FormDigestValue.
        /// </summary>
        public Int32 FormDigestTimeoutSeconds { get; set; }
        public string FormDigestValue { get; set; }
        public string LibraryVersion { get; set; }
        public string SiteFullUrl { get; set; }
        public SupportedSchemaVersionList SupportedSchemaVersions { get; set; }
        public string WebFullUrl { get; set; }
    }

    public sealed class SupportedSchemaVersionList
    {
        public SchemaVersionMetadata __metadata { get; set; }
        /// <summary>
        /// The supported schema version strings, in the "results" array under
        /// SupportedSchemaVersions.
        /// </summary>
        public IList<string> results { get; set; }
    }
}
