using Newtonsoft.Json;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Only access_token is mapped. Any other fields in the token response are ignored.
    /// </summary>
    public class BoxJWTToken
    {
        private string _access_token;


        /// <summary>
        /// Access_token stays null until the JSON is deserialized.
        /// </summary>
        public BoxJWTToken()
        {

        }

        /// <summary>
        /// The access token that was granted.
        /// </summary>
        [JsonProperty(PropertyName = "access_token")]
        public string Access_token { get { return _access_token; } set { _access_token = value; } }


    }
}
