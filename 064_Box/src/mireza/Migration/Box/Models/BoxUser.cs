/*
 * Box user entity carrying the name and login read from JSON, with the matching field-name
 * constants.
 */
using Newtonsoft.Json;

namespace mireza.Migration.Box.Models
{
    public class BoxUser : BoxEntity
    {
        public const string FieldName = "name";
        public const string FieldLogin = "login";

        private string _name;

        private string _login;

        [JsonProperty(PropertyName = "name")]
        public string Name
        {
            get { return _name; }
            // The private setters mean Name and Login are set only through deserialization,
            // because JsonProperty lets Json.NET reach them.
            private set { _name = value; }
        }

        [JsonProperty(PropertyName = "login")]
        public string Login
        {
            get { return _login; }
            private set { _login = value; }
        }
    }
}
