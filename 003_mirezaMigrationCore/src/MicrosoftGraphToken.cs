using Newtonsoft.Json;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Serializable token for building credentials, has Microsoft Graph specific specializations
    /// </summary>
    public class MicrosoftGraphToken : TokenBase
    {
        private string scope;
        private string extExpiresIn;
        private string expiresOn;
        private string notBefore;
        private string resource;
        private string idToken;

        /// <summary>
        /// Scopes as defined by the Graph API permissions
        /// </summary>
        [JsonProperty("scope")]
        public string Scope
        {
            get { return scope; }
            set { scope = value; }
        }

        /// <summary>
        /// Alternative expiration extension time value [seconds]
        /// </summary>
        [JsonProperty("ext_expires_in")]
        public string ExtExpiresIn
        {
            get { return extExpiresIn; }
            set { extExpiresIn = value; }
        }

        /// <summary>
        /// Another alternative expiration time
        /// </summary>
        [JsonProperty("expires_on")]
        public string ExpiresOn
        {
            get { return expiresOn; }
            set { expiresOn = value; }
        }

        /// <summary>
        /// Do not process before
        /// </summary>
        [JsonProperty("not_before")]
        public string NotBefore
        {
            get { return notBefore; }
            set { notBefore = value; }
        }

        /// <summary>
        /// Resource requested
        /// </summary>
        [JsonProperty("resource")]
        public string Resource
        {
            get { return resource; }
            set { resource = value; }
        }

        /// <summary>
        /// Identity pool token
        /// </summary>
        [JsonProperty("id_token")]
        public string IdToken
        {
            get { return idToken; }
            set { idToken = value; }
        }


    }
}
