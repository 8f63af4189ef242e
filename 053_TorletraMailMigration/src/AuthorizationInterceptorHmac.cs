using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Torletra.Crypto;
using Torletra.Util;

namespace Torletra.MailMigration
{
    internal class AuthorizationInterceptorHmac : IHttpExecuteInterceptor
    {
        private readonly Config _config;
        private readonly string _version = Utils.GetAssemblyFileVersion();
            
        internal AuthorizationInterceptorHmac(Config config)
        {
            _config = config;
        }

        /// <summary>
        /// for hmac auth, we provide the secret used to sign the headers & body hash
        /// one criticism is the hmac process described in org api docs does not leverage the http request headers
        /// or the body for the signing process - it uses a data object.
        /// we'll just make a request and measure the amount of rejected hmac auth (should be zero)
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task Intercept(HttpRequestMessage request)
        {
            // The hex secret is used as UTF-8 text for the HMAC key, not decoded to bytes, so 64
            // hex characters make a 64-byte key.
            var key = Encoding.UTF8.GetBytes(_config.Secret);

            // Method, path, query, signed headers, signed header names and body hash are joined
            // with newlines in a fixed order. Any change to the order or spacing alters the
            // signature.
            var method = request.Method.ToString().ToUpper();
            var path = request.RequestUri.AbsolutePath;
            // The query is signed without its leading '?'. With no query an empty line is still
            // appended, so the line count stays fixed.
            var queryParams = request.RequestUri.Query?.TrimStart('?');

            // set headers that we haven't yet
            request.Headers.Date = System.DateTimeOffset.UtcNow;
            // The Date and Host headers are set here so that the values sent match the values
            // signed.
            var host = request.Headers.Host = request.RequestUri.Host;
                
            var sb = new StringBuilder();
            sb.Append(method).Append('\n');
            sb.Append(path).Append('\n');
            sb.Append(queryParams).Append('\n');

            // add content type, if not an empty body
            // body content occurs in many requests to the acm & account client
            var ctHeader = request.Content?.Headers?.ContentType;
            string signedheaders;
            // Content type is signed only when a body with that header exists, and the signed
            // header list names exactly the headers that went into the string.
            if (ctHeader != null)
            {
                sb.AppendFormat("content-type:{0}\n", ctHeader);
                signedheaders = "content-type;date;host";
            }
            else
            {
                signedheaders = "date;host";                    
            }
                
            // The R format gives the RFC 1123 date text, which is the same form the Date header
            // carries.
            sb.AppendFormat("date:{0:R}\n", request.Headers.Date.Value);
            sb.AppendFormat("host:{0}\n", host);
            sb.Append('\n');
            sb.Append(signedheaders + "\n");
                                                
            // get the body hash
            var data = new byte[] {};
            if (request.Content != null)
            {
                // The body is read in full for hashing. A request with no content hashes an empty
                // array.
                data = await request.Content.ReadAsByteArrayAsync();
            }

            // append the body hash
            string toSign;
            using (var sha256 = new SHA256CryptoServiceProvider())
            using (var hmac = new HMACSha256CryptoServiceProvider(key))
            {
                // hash the body (or empty byte array) & convert to hex lowercase string
                string hashHexString = Utils.ByteToHexString(sha256.ComputeHash(data)).ToLower();               

                // append the body hash
                sb.Append(hashHexString);

                // interpolate into a string
                toSign = sb.ToString();

                // hash what we want to sign
                var toSignHash = Utils.ByteToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(toSign))).ToLower();
           
                // setup the authorization headers
                string tokenId = _config.TokenId ?? @"<null>";
                // Removing before adding keeps one value per header when the same request is
                // signed again on a retry.
                request.Headers.Remove("X-auth-signedheaders");
                request.Headers.Add("X-auth-signedheaders", signedheaders);
                request.Headers.Remove("X-Torletra-Client");
                request.Headers.Add("X-Torletra-Client", "data_migration_library:" + _version);
                request.Headers.Authorization = null;
                // The token id and the lowercase hex HMAC are sent as "HMAC tokenId:signature". A
                // missing token id is sent as the literal text <null>.
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("HMAC", tokenId + ":" + toSignHash);
            }
        }
    }
}
