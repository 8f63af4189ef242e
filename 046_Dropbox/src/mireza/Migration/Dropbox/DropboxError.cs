/*
 * Maps the JSON error body returned by the Dropbox API, with a summary string and a nested error
 * holding a tag, a no-account value and a path that carries its own tag. JsonProperty names bind
 * the snake_case and ".tag" keys to these properties, and ToString writes the object back with the
 * same names.
 */
using Newtonsoft.Json;

namespace mireza.Migration.Dropbox
{
    /// <summary>
    /// Represents DropboxError Object with Error Message.
    /// </summary>
    public class DropboxError
    {
        private string _errorSummary;
        private Error _errorDetail;

        public DropboxError()
        {
        }

        [JsonProperty("error_summary")]
        public string ErrorSummary { get => _errorSummary; set => _errorSummary = value; }

        [JsonProperty("error")]
        public Error ErrorDetail { get => _errorDetail; set => _errorDetail = value; }

        public override string ToString()
        {
            // Uses default settings, so null fields are written as JSON nulls rather than left
            // out.
            return JsonConvert.SerializeObject(this);
        }

        public class Error
        {
            private string _tag;
            private string _noAccount;
            private ItemPath _path;
            public Error()
            {

            }

            /// <summary>
            /// ".tag" is the key under which Dropbox JSON names which case of an error union was
            /// returned.
            /// </summary>
            [JsonProperty(".tag")]
            public string Tag { get => _tag; set => _tag = value; }

            [JsonProperty("no_account")]
            public string NoAccount { get => _noAccount; set => _noAccount = value; }

            [JsonProperty("path")]
            public ItemPath Path { get => _path; set => _path = value; }
        }

        public class ItemPath
        {
            private string _tag;
            public ItemPath()
            {
            }

            [JsonProperty(".tag")]
            public string Tag { get => _tag; set => _tag = value; }
        }
    }
}
