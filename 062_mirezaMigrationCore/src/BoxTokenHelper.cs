/*
 * Obtains and persists Box OAuth2 credentials. GetToken and OAuth2TokenSave read and write a
 * per-email BoxOAuthCache row, and Clear deletes the whole auth cache file. For server-to-server
 * auth, GetBoxJwtAuthCodeContent builds a signed JWT assertion. GetRsaProvider parses the PEM
 * private key with BouncyCastle, ConvertRsaPrivateKeyToDotNet maps it to RSAParameters padded by
 * ConvertRsaParametersField, and that key signs the token placed in the form body.
 * GetNonJwtAuthorisationRequestString only formats the browser authorisation URL.
 */
using mireza.Common;
using Microsoft.IdentityModel.Tokens;
using NLog;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Pri.LongPath;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Cryptography;
using File = System.IO.File;

namespace mireza.Migration.Core
{
    public static class BoxTokenHelper
    {
        private static readonly Logger _logger = LogManager.GetLogger("MigrationCore");

        public const string BOX_AUTH_API_ENDPOINT = "https://api.box.com/oauth2/token";
        /// <summary>
        /// The placeholders are filled in order: redirect URI, client id, login, then state.
        /// </summary>
        public const string NONJWT_AUTHORISATIONCODE_ENDPOINT = "https://app.box.com/api/oauth2/authorize?response_type=code&redirect_uri={0}&client_id={1}&box_login={2}&state={3}";

        /// <summary>
        /// Returns the loaded cache when a row exists for the email. It returns null when there is
        /// no row or when loading throws, so callers must treat null as having no cached token.
        /// </summary>
        public static BoxOAuthCache GetToken(Configuration configuration, string email)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            try
            {
                var serializer = new BoxOAuthCache(configuration, email);
                return serializer.Load(serializer.Id) ? serializer : null;
            }
            catch (Exception ex)
            {
                _logger.Debug("Load failed:", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Copies the token into a new cache object keyed by the email instead of saving the passed
        /// instance. A save failure is logged at Debug and swallowed, so callers get no sign that
        /// nothing was stored.
        /// </summary>
        public static void OAuth2TokenSave(Configuration configuration, string email, BoxOAuthCache token)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            if (token == null)
            {
                throw new ArgumentNullException(nameof(token));
            }

            try
            {
                
                var serializer = new BoxOAuthCache(configuration, email);

                serializer.AccessToken = token.AccessToken;
                serializer.ExpiresIn = token.ExpiresIn;
                // A null refresh token is stored as an empty string.
                serializer.RefreshToken = token.RefreshToken ?? string.Empty;
                serializer.TokenType = token.TokenType;
                // Each save stamps a fresh random GUID into Locker.
                serializer.Locker = Guid.NewGuid().ToString();

                serializer.Save();
            }
            catch (Exception ex)
            {
                _logger.Debug("Save failed:", ex.Message);
            }
        }

        /// <summary>
        /// Deletes the entire file named from the application name and the same file-name constant
        /// the cache classes use. This removes every stored row, not only one user's.
        /// </summary>
        public static void Clear(Configuration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            // SQLite pools are cleared before the file is checked and deleted. A missing file
            // simply returns.
            DatabaseCreator.SQLiteClearAllPools();
            string fileName = configuration.StorageContext.GetAuthCacheFileName(configuration.ApplicationName, FileNames.OAUTH_COACH_INTERNAL_DB_V2_NAME);

            if (!File.Exists(fileName))
            {
                return;
            }

            File.Delete(fileName);
        }

        /// <summary>
        /// The arguments are inserted verbatim by string.Format, with no URL encoding applied here.
        /// </summary>
        public static string GetNonJwtAuthorisationRequestString(string redirectUri, string clientId, string adminEmail, string state)
        {
            return
                string.Format(NONJWT_AUTHORISATIONCODE_ENDPOINT,
                redirectUri, clientId, adminEmail, state);
        }

        public static FormUrlEncodedContent GetBoxJwtAuthCodeContent(BoxJWTAuthModel jwtAuthModel)
        {
            if (jwtAuthModel == null)
            {
                throw new ArgumentNullException(nameof(jwtAuthModel));
            }

            RSA rsa = GetRsaProvider(jwtAuthModel);
            byte[] bytes = new byte[64];
            RandomNumberGenerator.Create().GetBytes(bytes);
            // The 64 random bytes become an 88-character Base64 jti, so each assertion carries a
            // distinct id.
            string jwt_Id = Convert.ToBase64String(bytes);
            //create a JWT payload that will be encoded using enterpise claims
            DateTime expire = DateTime.UtcNow.AddSeconds(45);
            var claims = new List<Claim>
            {
                new Claim("sub", jwtAuthModel.EnterpriseID),
                new Claim("box_sub_type", "enterprise"),
                new Claim("aud", "https://api.box.com/oauth2/token"),
                new Claim("jti", jwt_Id)
            };
            // The issuer is the client id and the audience is the token endpoint. No not-before
            // time is set, and the token expires 45 seconds after creation in UTC.
            var jwtPayload = new JwtPayload(
                jwtAuthModel.BoxAppSettings.ClientID,
                "https://api.box.com/oauth2/token",
                claims,
                null,
                expire
            );

            var securityKey = new RsaSecurityKey(rsa);
            // The token is signed with RS256 using the imported key. WriteToken produces the
            // compact string sent as the assertion, together with the client id and secret.
            var signingCredentials = new SigningCredentials(securityKey, SecurityAlgorithms.RsaSha256);
            var jwtSecurityToken = new JwtSecurityToken(new JwtHeader(signingCredentials), jwtPayload);
            var handler = new JwtSecurityTokenHandler();
            var assertion = handler.WriteToken(jwtSecurityToken);

            var authResponse =
                new FormUrlEncodedContent(
                new[]{
                    new KeyValuePair<string, string>("grant_type", "urn:ietf:params:oauth:grant-type:jwt-bearer"),
                    new KeyValuePair<string, string>("assertion", assertion),
                    new KeyValuePair<string, string>("client_id", jwtAuthModel.BoxAppSettings.ClientID),
                    new KeyValuePair<string, string>("client_secret", jwtAuthModel.BoxAppSettings.ClientSecret)
                    }
               );

            return authResponse;
        }

        /// <summary>
        /// Decrypts the PEM in AppAuth.PrivateKey with AppAuth.Passphrase through PasswordFinder
        /// and returns a .NET RSA holding that key.
        /// </summary>
        private static RSA GetRsaProvider(BoxJWTAuthModel jwtAuthModel)
        {
            if (jwtAuthModel == null)
            {
                throw new ArgumentNullException(nameof(jwtAuthModel));
            }

            //read private key string
            BoxAppAuth appAuth = jwtAuthModel.BoxAppSettings.AppAuth;
            var sReader = new StringReader(appAuth.PrivateKey);

            //load the pem as RSA private key parameters
            var passwordFinder = new PasswordFinder(appAuth.Passphrase);
            var pemReader = new PemReader(sReader, passwordFinder);
            var privateKey = pemReader.ReadObject();
            // The PEM must decode to an RSA private key with CRT parameters; any other object
            // makes this cast throw InvalidCastException.
            var rsaPrivateKeyStructure = (RsaPrivateCrtKeyParameters)privateKey;

            return ConvertRsaParametersToRsa(
                        ConvertRsaPrivateKeyToDotNet(
                        rsaPrivateKeyStructure
                    )
                );
        }

        private static RSA ConvertRsaParametersToRsa(RSAParameters rsaKeyInfo)
        {
            RSA rsa = RSA.Create();
            rsa.ImportParameters(rsaKeyInfo);
            return rsa;
        }

        /// <summary>
        /// Modulus, public exponent, P and Q keep their natural unsigned length. D is then padded
        /// to the modulus length, DP to P's length, and DQ and InverseQ to Q's length, matching the
        /// sizes ImportParameters expects.
        /// </summary>
        private static RSAParameters ConvertRsaPrivateKeyToDotNet(RsaPrivateCrtKeyParameters privateKey)
        {
            if (privateKey == null)
            {
                throw new ArgumentNullException(nameof(privateKey));
            }

            var rsaParameters = new RSAParameters
            {
                Modulus = privateKey.Modulus.ToByteArrayUnsigned(),
                Exponent = privateKey.PublicExponent.ToByteArrayUnsigned(),
                P = privateKey.P.ToByteArrayUnsigned(),
                Q = privateKey.Q.ToByteArrayUnsigned()
            };
            rsaParameters.D = ConvertRsaParametersField(privateKey.Exponent, rsaParameters.Modulus.Length);
            rsaParameters.DP = ConvertRsaParametersField(privateKey.DP, rsaParameters.P.Length);
            rsaParameters.DQ = ConvertRsaParametersField(privateKey.DQ, rsaParameters.Q.Length);
            rsaParameters.InverseQ = ConvertRsaParametersField(privateKey.QInv, rsaParameters.Q.Length);

            return rsaParameters;
        }

        /// <summary>
        /// Returns n's unsigned big-endian bytes, left-padded with zeros to exactly size bytes. For
        /// example, size 256 and a 255-byte value give a zero at index 0 followed by the value; a
        /// value that is already 256 bytes is returned unchanged.
        /// </summary>
        private static byte[] ConvertRsaParametersField(Org.BouncyCastle.Math.BigInteger n, int size)
        {
            byte[] bs = n.ToByteArrayUnsigned();
            if (bs.Length == size)
            {
                return bs;
            }

            // A value longer than size cannot be padded and is rejected.
            if (bs.Length > size)
            {
                throw new ArgumentException("Specified size too small", "size");
            }

            byte[] padded = new byte[size];
            Array.Copy(bs, 0, padded, size - bs.Length, bs.Length);
            return padded;
        }
    }
}
