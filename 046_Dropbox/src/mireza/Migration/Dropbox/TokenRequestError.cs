/*
 * Maps the JSON body of a failed token request, with its error and error_description fields.
 */
namespace mireza.Migration.Dropbox
{
    using mireza.Migration.Core;

    public class TokenRequestError
    {
        public TokenRequestError()
        {
        }

        [Newtonsoft.Json.JsonProperty("error_description")]
        public string ErrorDescription { get; set; }
        [Newtonsoft.Json.JsonProperty("error")]
        public string Error { get; set; }
    }
}
