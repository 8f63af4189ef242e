/*
 * Fills 32 random bytes to build a code verifier, then derives the code challenge from the
 * verifier's SHA-256 hash. Both values are returned as URL-safe Base64 text through out
 * parameters.
 */
using mireza.Common;

using System;
using System.IdentityModel.Tokens;
using System.Security.Cryptography;
using System.Text;

namespace mireza.Migration.Core
{
    public static class CodeVerifier
    {
        public static void Verify(out string codeVerifier, out string codeChallenge)
        {
            // https://tools.ietf.org/html/rfc7636#section-4.1

            var rng = RandomNumberGenerator.Create();
            var bytes = new byte[32];
            rng.GetBytes(bytes);
            codeVerifier = Base64UrlEncoder.Encode(Convert.ToBase64String(bytes));

            var sha256 = StringUtil.SHA256(codeVerifier);

            codeChallenge = Base64UrlEncoder.Encode(sha256);
        }
    }
}
