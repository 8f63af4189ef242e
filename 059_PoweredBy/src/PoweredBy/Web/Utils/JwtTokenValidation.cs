using Microsoft.IdentityModel.Tokens;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Principal;
using System.Web;

namespace PoweredBy.Web.Utils
{
    /// <summary>
    /// Class used to get a valid jwt token
    /// </summary>
    public class JwtTokenValidation
    {
        /// <summary>
        /// Constructor of the class
        /// </summary>
        public JwtTokenValidation()
        {
        }

        /// <summary>
        /// The method gets a valid jwt token
        /// </summary>
        /// <param name="key">SecretKey</param>
        /// <param name="issuer">Issuer of the token</param>
        /// <param name="audience">Audience of the token</param>
        /// <param name="claims">Associated claims, user identifier</param>
        /// <param name="notBefore">Starting date</param>
        /// <param name="expires">Validity date</param>
        /// <returns>Jwt token</returns>
        public static string GetJwtToken(byte[] key, string issuer = null, string audience = null, ClaimsIdentity claims = null, DateTime? notBefore = null, DateTime? expires = null)
        {
            // Tokens are signed with HMAC-SHA256 using the given key; any key bytes the library
            // accepts can be used.
            var tokenHandler = new JwtSecurityTokenHandler();

            var credentials = new SigningCredentials(new SymmetricSecurityKey(key),
                SecurityAlgorithms.HmacSha256Signature);

            // Null issuer, audience, claims or dates are left out of the token, so a token without
            // expires never times out.
            var token = tokenHandler.CreateJwtSecurityToken(issuer, audience, claims, notBefore, expires, null, credentials);
            return tokenHandler.WriteToken(token);
        }

        /// <summary>
        /// The method checks a valid jwt token and return the ClaimsPrincipal value associated
        /// </summary>
        /// <param name="token">Jwt token</param>
        /// <param name="key">SecretKey used to encript token</param>
        /// <param name="issuer">Issuer of the token</param>
        /// <param name="audience">Audience of the token</param>
        /// <returns>Principal</returns>
        public static ClaimsPrincipal CheckToken(string token, byte[] key, string issuer = null, string audience = null)
        {
            // Throws instead of returning null when the signature, issuer, audience or lifetime
            // does not validate.
            var tokenHandler = new JwtSecurityTokenHandler();

            // The issuer and audience expected here must match the ones used in GetJwtToken, or
            // validation fails.
            var validationParameters = new TokenValidationParameters() { ValidAudience = audience, ValidIssuer = issuer, IssuerSigningKey = new SymmetricSecurityKey(key), ValidateAudience = audience != null, ValidateIssuer = issuer != null, RequireExpirationTime = false };

            return tokenHandler.ValidateToken(token, validationParameters, out var _);
        }
    }
}
