/*
 * Issues and validates compact JWTs signed with one shared symmetric key. The same key bytes must
 * be passed to both methods. GetJwtToken signs with HMAC-SHA256. CheckToken checks the signature
 * against that key and returns the token's claims.
 */
using System;
using System.IdentityModel.Tokens.Jwt;  // served JWT package (its 5+ API)
using Microsoft.IdentityModel.Tokens;
using System.Security.Claims;

namespace PoweredBy.Common.Utils
{
    public class JwtTokenValidation
    {
        public static string GetJwtToken(byte[] key, string issuer = null, string audience = null,
            ClaimsIdentity claims = null, DateTime? notBefore = null, DateTime? expires = null)
        {
            var tokenHandler = new JwtSecurityTokenHandler();
            // The two algorithm identifiers name HMAC-SHA256 as the signature algorithm and
            // SHA-256 as the digest.
            var signingCredentials = new SigningCredentials(new SymmetricSecurityKey(key),
                "http://www.w3.org/2001/04/xmldsig-more#hmac-sha256",
                "http://www.w3.org/2001/04/xmlenc#sha256");
            // The null argument is issuedAt. Null issuer, audience or claims leave those parts out
            // of the token.
            var token = tokenHandler.CreateJwtSecurityToken(issuer, audience, claims, notBefore, expires, null, signingCredentials);
            return tokenHandler.WriteToken(token);
        }

        public static ClaimsPrincipal CheckToken(string token, byte[] key, string issuer = null, string audience = null)
        {
            var tokenHandler = new JwtSecurityTokenHandler();
            var validationParameters = new TokenValidationParameters
            {
                ValidAudience = audience,
                ValidIssuer = issuer,
                IssuerSigningKey = new SymmetricSecurityKey(key)
            };

            SecurityToken securityToken;
            // ValidateToken throws when any check fails, rather than returning null. The parsed
            // token comes back through securityToken but is not used.
            return tokenHandler.ValidateToken(token, validationParameters, out securityToken);
        }
    }
}
