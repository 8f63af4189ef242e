using Newtonsoft.Json;

namespace mireza.Migration.Core
{
    /// <summary>
    /// This maps the app settings JSON object. The JsonProperty names fix the wire format.
    /// </summary>
    public class BoxAppSettings
    {
        private string _clientID;
        private string _clientSecret;
        private BoxAppAuth _appAuth;


        /// <summary>
        /// AppAuth stays null unless the JSON supplies it, and the JWT code reads it without a
        /// check.
        /// </summary>
        public BoxAppSettings()
        {

        }

        /// <summary>
        /// Box provided client identifier
        /// </summary>
        [JsonProperty(PropertyName = "clientID")]
        public string ClientID { get { return _clientID; } set { _clientID = value; } }

        /// <summary>
        /// Box provided client secret
        /// </summary>
        [JsonProperty(PropertyName = "clientSecret")]
        public string ClientSecret { get { return _clientSecret; } set { _clientSecret = value; } }

        /// <summary>
        /// For JWT specific application auth properties
        /// </summary>
        [JsonProperty(PropertyName = "appAuth")]
        public BoxAppAuth AppAuth { get { return _appAuth; } set { _appAuth = value; } }


    }
}
