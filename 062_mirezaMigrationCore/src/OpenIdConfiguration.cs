/*
 * Holds an OpenID Connect discovery document read with Newtonsoft.Json, mapping each snake_case
 * key to a property through JsonProperty. TenantId is not read from the JSON; it is derived from
 * Issuer on every get. ToString writes the object back out as JSON.
 */
namespace mireza.Migration.Core
{
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;

    /// <summary>
    /// OpenIdConfiguration for use with JSON.
    /// </summary>
    public class OpenIdConfiguration
    {
        [JsonProperty("authorization_endpoint")]
        public string AuthorizationEndpoint { get; set; }

        [JsonProperty("token_endpoint")]
        public string TokenEndpoint { get; set; }

        [JsonProperty("token_endpoint_auth_methods_supported")]
        public IList<string> TokenEndpointAuthMethodsSupported { get; set; }

        [JsonProperty("jwks_uri")]
        public string JwksUri { get; set; }

        [JsonProperty("response_modes_supported")]
        public IList<string> ResponseModesSupported { get; set; }

        [JsonProperty("subject_types_supported")]
        public IList<string> SubjectTypesSupported { get; set; }

        [JsonProperty("id_token_signing_alg_values_supported")]
        public IList<string> IdTokenSigningAlgValuesSupported { get; set; }

        [JsonProperty("http_logout_supported")]
        public bool HttpLogoutSupported { get; set; }

        [JsonProperty("frontchannel_logout_supported")]
        public bool FrontchannelLogoutSupported { get; set; }

        [JsonProperty("end_session_endpoint")]
        public string EndSessionEndpoint { get; set; }

        [JsonProperty("response_types_supported")]
        public IList<string> ResponseTypesSupported { get; set; }

        [JsonProperty("scopes_supported")]
        public IList<string> ScopesSupported { get; set; }

        [JsonProperty("issuer")]
        public string Issuer { get; set; }

        [JsonProperty("claims_supported")]
        public IList<string> ClaimsSupported { get; set; }

        /// <summary>
        /// Microsoft-specific keys like this one and those below stay at their defaults, false or
        /// null, when the document lacks them.
        /// </summary>
        [JsonProperty("microsoft_multi_refresh_token")]
        public bool MicrosoftMultiRefreshToken { get; set; }

        [JsonProperty("check_session_iframe")]
        public string CheckSessionIframe { get; set; }

        [JsonProperty("userinfo_endpoint")]
        public string UserinfoEndpoint { get; set; }

        [JsonProperty("tenant_region_scope")]
        public string TenantRegionScope { get; set; }

        [JsonProperty("cloud_instance_name")]
        public string CloudInstanceName { get; set; }

        [JsonProperty("cloud_graph_host_name")]
        public string CloudGraphHostName { get; set; }

        [JsonProperty("msgraph_host")]
        public string MsgraphHost { get; set; }

        [JsonProperty("rbac_url")]
        public string RbacUrl { get; set; }

        /// <summary>
        /// Takes the last path segment of Issuer. For an issuer "a/b/tenant/", trailing slashes are
        /// trimmed to give "a/b/tenant", which splits to "tenant". An issuer with no '/' is
        /// returned whole.
        /// </summary>
        public string TenantId
        {
            get
            {
                // A null or empty Issuer gives null instead of an empty segment.
                if (!string.IsNullOrEmpty(Issuer))
                {
                    return Issuer.TrimEnd('/').Split('/').Last();
                }

                return null;
            }
        }

        /// <summary>
        /// Newtonsoft.Json serializes public getters too, so the output also includes a "TenantId"
        /// key derived from Issuer.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
