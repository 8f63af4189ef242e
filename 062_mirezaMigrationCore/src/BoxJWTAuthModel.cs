using Newtonsoft.Json;

namespace mireza.Migration.Core
{
    /// <summary>
    /// This is the root of the app config JSON used to build the JWT assertion.
    /// </summary>
    public class BoxJWTAuthModel
    {
        private BoxAppSettings _boxAppSettings;
        private string _enterpriseId;

        /// <summary>
        /// Both properties stay null until the JSON is deserialized.
        /// </summary>
        public BoxJWTAuthModel()
        {

        }

        /// <summary>
        /// Json object containing your application's client ID, client secret, JWT public key ID, JWT private key, JWT private key password, and the array of public keys for your application.
        /// </summary>
        [JsonProperty(PropertyName = "boxAppSettings")]
        public BoxAppSettings BoxAppSettings { get { return _boxAppSettings; } set { _boxAppSettings = value; } }


        /// <summary>
        /// The ID of the Box Enterprise the application is authorized on behalf of.
        /// </summary>
        [JsonProperty(PropertyName = "enterpriseID")]
        public string EnterpriseID { get { return _enterpriseId; } set { _enterpriseId = value; } }

    }
}
