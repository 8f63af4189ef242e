using Newtonsoft.Json;

namespace PoweredBy.Web.ExternalLoginProviders
{
    /// <summary>
    /// Profile fields read from the Microsoft user response.
    /// </summary>
    public class MicrosoftUserInfo
    {
        /// <summary>
        /// Email address of the user.
        /// </summary>
        [JsonProperty("mail")]
        public string Mail { get; set; }

        /// <summary>
        /// The userPrincipalName value of the user.
        /// userPrincipalName sometimes looks like an email address but is not always the user's email address.
        /// </summary>
        [JsonProperty("userPrincipalName")]
        public string UserPrincipalName { get; set; }
    }
}
