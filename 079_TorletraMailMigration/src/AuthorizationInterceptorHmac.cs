/*
 * Signs each outgoing HTTP request with HMAC-SHA256 over a canonical string made of the method,
 * path, query, chosen headers and a SHA-256 hash of the body. Intercept sets the Date and Host
 * headers before building that string, so the signed values match what is sent. It then adds the
 * signed-header list, a client-version header and an "HMAC tokenId:signature" Authorization
 * header.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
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
   

    public async Task Intercept(HttpRequestMessage request)
    {
      var key = Encoding.UTF8.GetBytes(_config.Secret);


      var httpVerb = request.Method.ToString().ToUpper();
      // Holds only the path; the query, with its leading '?', goes on the next canonical line.
      var pathAndQuery = request.RequestUri.AbsolutePath;
      var queryAndParams = request.RequestUri.Query;

      request.Headers.Date = DateTimeOffset.UtcNow;
      request.Headers.Host = request.RequestUri.Host;


      var sb = new StringBuilder();
      sb.Append(httpVerb).Append('\n');
      sb.Append(pathAndQuery).Append('\n');
      sb.Append(queryAndParams).Append('\n');
      MediaTypeHeaderValue type = request.Content?.Headers?.ContentType;
      string signedheaders;

      // Content-Type is signed only when the request has content carrying that header, and the
      // signed-header list must match, e.g. "date;host" for a bodiless GET.
      if (type != null)
      {
        sb.AppendFormat("content-type:{0}\n", type);
        signedheaders = "content-type;date;host";
      }
      else
      {
        signedheaders = "date;host";
      }
      // R prints the date in RFC 1123 form; the blank line after host separates the headers from
      // the signed-header list.
      sb.AppendFormat("date:{0:R}\n", request.Headers.Date.Value);
      sb.AppendFormat("host:{0}\n", request.Headers.Host);
      sb.Append('\n');
      sb.Append(string.Format("{0}\n", signedheaders));

      // A missing body is hashed as zero bytes, so the last canonical line is then the SHA-256 of
      // empty input.
      var bodyBytes = new byte[0];
      if (request.Content != null)
        bodyBytes = await request.Content.ReadAsByteArrayAsync();

      string contentToSignString;
      string signedHashInHex;

      using (var sha256 = new SHA256CryptoServiceProvider())
      {
        using (var hmac = new HMACSha256CryptoServiceProvider(key))
        {
          var bodyHexString = Utils.ByteToHexString(sha256.ComputeHash(bodyBytes)).ToLower();
          sb.Append(bodyHexString);

          contentToSignString = sb.ToString();

          signedHashInHex = Utils.ByteToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(contentToSignString))).ToLower();
        }
      }
    
      var tokenId = _config.TokenId ?? "<null>";

      // Removing before adding keeps one value per header if the same request is intercepted
      // again.
      request.Headers.Remove("X-auth-signedheaders");
      request.Headers.Add("X-auth-signedheaders", signedheaders);
      request.Headers.Remove("X-Torletra-Client");
      request.Headers.Add("X-Torletra-Client", $"data_migration_library:{_version}");
      request.Headers.Authorization = null;
      request.Headers.Authorization = new AuthenticationHeaderValue("HMAC", $"{tokenId}:{signedHashInHex}");

    }
  }
}
