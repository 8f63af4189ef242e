/*
 * Data shapes for a Google sign-in: an email and token sent in, the token response, and a
 * verification result. The DataMember names map the snake_case JSON keys onto these properties.
 */
using System.Runtime.Serialization;

namespace PoweredBy.Web.Models
{
    public class GoogleApiLoginModel
    {
        public string Email { get; set; }
        public string Token { get; set; }
    }

    [DataContract]
    public class GoogleAccessTokenInfo
    {
        [DataMember(Name = "access_token")]
        public string AccessToken { get; set; }

        [DataMember(Name = "id_token")]
        public string IdToken { get; set; }

        [DataMember(Name = "refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// Held as a string, so any expiry arithmetic needs parsing first.
        /// </summary>
        [DataMember(Name = "expires_in")]
        public string ExpiresIn { get; set; }

        [DataMember(Name = "token_type")]
        public string TokenType { get; set; }
    }

    [DataContract]
    public class GoogleAccessTokenVerify
    {
        [DataMember(Name = "email")]
        public string Email { get; set; }

        [DataMember(Name = "email_verified")]
        public bool EmailVerified { get; set; }
    }
}
