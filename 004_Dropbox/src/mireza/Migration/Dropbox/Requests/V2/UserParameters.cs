/*
 * Paging arguments for a user list request: a limit and a cursor. Both are nullable, so unset
 * values serialize as null.
 */
using Newtonsoft.Json;

namespace mireza.Migration.Dropbox.Requests.V2
{
    public class UserParameters
    {
        private int? _limit;
        private string _cursor;

        public UserParameters()
        {

        }

        [JsonProperty("limit")]
        public int? Limit { get => _limit; set => _limit = value; }

        [JsonProperty("cursor")]
        public string Cursor { get => _cursor; set => _cursor = value; }

    }
}
