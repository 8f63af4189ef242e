/*
 * Stores one Dropbox OAuth token per user email through InternalBase, with the email as the record
 * id. The JsonProperty names let Newtonsoft.Json read and write the fields as access_token,
 * team_id and token_type. Save always calls base.Save(true), and Clear does nothing when no
 * _dbAccess is set.
 */
using Newtonsoft.Json;

namespace mireza.Migration.Core
{
    public class DropboxOAuthCache: InternalBase
    {
        /// <summary>
        /// Fields start as empty strings rather than null.
        /// </summary>
        private string _access_token = string.Empty;
        private string _team_id = string.Empty;
        private string _token_type = string.Empty;

        public DropboxOAuthCache(Configuration configuration, string userEmail) : base(configuration, userEmail)
        {
            _id = userEmail;
        }

        public DropboxOAuthCache() : base()
        {
        }

        [JsonProperty(PropertyName = "access_token")]
        public string AccessToken
        {
            get => _access_token;
            set => _access_token = value;
        }

        [JsonProperty(PropertyName = "team_id")]
        public string TeamId
        {
            get => _team_id;
            set => _team_id = value;
        }

        [JsonProperty(PropertyName = "token_type")]
        public string TokenType
        {
            get => _token_type;
            set => _token_type = value;
        }

        public override bool Save()
        {
            return base.Save(true);
        }

        public void Clear()
        {
            if (_dbAccess != null)
            {
                _dbAccess.Clear();
            }
        }
    }
}
