/*
 * Holds an error body from a token request, with its error code and error_description text as
 * Newtonsoft.Json reads them.
 */
using Newtonsoft.Json;

namespace mireza.Migration.Dropbox
{
    public class TokenRequestError
    {
        private string _errorDescription;
        private string _error;

        public TokenRequestError()
        {

        }

        [JsonProperty("error_description")]
        public string ErrorDescription { get => _errorDescription; set => _errorDescription = value; }
        [JsonProperty("error")]
        public string Error { get => _error; set => _error = value; }
    }
}
