/*
 * Produces a random verifier and its challenge: 32 random bytes become 44 characters of Base64
 * text, which are then Base64Url-encoded; the challenge is the Base64Url form of StringUtil.SHA256
 * applied to that verifier text.
 */
using System;
using System.Security.Cryptography;

using mireza.Common;

using Microsoft.IdentityModel.Tokens;

namespace mireza.Migration.Core
{
    public static class CodeVerifier
    {
        public static void Verify(out string codeVerifier, out string codeChallenge)
        {
            RandomNumberGenerator rng = RandomNumberGenerator.Create();

            byte[] verifierByteArray = new byte[32];

            rng.GetBytes(verifierByteArray);

            codeVerifier = Base64UrlEncoder.Encode(Convert.ToBase64String(verifierByteArray));

            var hashedByteArray = StringUtil.SHA256(codeVerifier);

            codeChallenge = Base64UrlEncoder.Encode(hashedByteArray);
        }
    }
}
