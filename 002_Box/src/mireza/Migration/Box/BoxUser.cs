/*
 * Box user with a display name and a login, filled from JSON. The reader keys users by Login, and
 * FieldName hides the inherited constant of the same name.
 */
using Newtonsoft.Json;

namespace mireza.Migration.Box
{
	public class BoxUser : BoxEntity
	{
		public new const string FieldName = "name";
		public const string FieldLogin = "login";
		private string _name;
        private string _login;

        [JsonProperty("name")]
        public string Name { get { return _name; } private set { this._name = value; } }

        [JsonProperty("login")]
        public string Login { get { return _login; } private set { this._login = value; } }

    }
}
