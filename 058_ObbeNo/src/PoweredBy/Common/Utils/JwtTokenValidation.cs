using System;
using System.IdentityModel.Tokens;
using System.Security.Claims;
using System.ServiceModel.Security.Tokens;

namespace PoweredBy.Common.Utils
{
    public class JwtTokenValidation
    {
        public static string GetJwtToken(byte[] key, string issuer = null, string audience = null,
            ClaimsIdentity claims = null, DateTime? notBefore = null, DateTime? expires = null)
        {
            var tokenHandler = new JwtSecurityTokenHandler();
            var signingCredentials = new SigningCredentials(new InMemorySymmetricSecurityKey(key),
                "http://www.w3.org/2001/04/xmldsig-more#hmac-sha256",
                "http://www.w3.org/2001/04/xmlenc#sha256");
            var token = tokenHandler.CreateToken(issuer, audience, claims, notBefore, expires, signingCredentials);
            return tokenHandler.WriteToken(token);
        }

        public static ClaimsPrincipal CheckToken(string token, byte[] key, string issuer = null, string audience = null)
        {
            var tokenHandler = new JwtSecurityTokenHandler();
            var validationParameters = new TokenValidationParameters
            {
                ValidAudience = audience,
                ValidIssuer = issuer,
                IssuerSigningToken = new BinarySecretSecurityToken(key)
            };

            SecurityToken securityToken;
            return tokenHandler.ValidateToken(token, validationParameters, out securityToken);
        }
    }
}
