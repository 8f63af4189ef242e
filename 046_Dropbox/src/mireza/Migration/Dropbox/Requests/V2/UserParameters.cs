/*
 * JSON request body with an optional page limit and a cursor for continuing a listing.
 */
namespace mireza.Migration.Dropbox.Requests.V2
{
    using Newtonsoft.Json;

    public class UserParameters
    {
        public UserParameters()
        {

        }

        [JsonProperty("limit")]
        public int? Limit { get; set; }

        [JsonProperty("cursor")]
        public string Cursor { get; set; }
    }
}
