// Stand-in for Independentsoft.Exchange (EWS client): the HTTP 401 answer the service gives to a
// sign-in it refuses, carried by the WebException the client throws (Service.Authenticate).
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;

namespace Independentsoft.Exchange
{
    internal sealed class UnauthorizedResponse : HttpWebResponse
    {
        private WebHeaderCollection _headers;
        private Uri _uri;

        // HttpWebResponse has no constructor open to other assemblies; instances come from Create.
        private UnauthorizedResponse() : base(null, default(StreamingContext)) { }

        public static UnauthorizedResponse Create(Uri uri)
        {
            var response = (UnauthorizedResponse)FormatterServices.GetUninitializedObject(typeof(UnauthorizedResponse));
            response._uri = uri;
            response._headers = new WebHeaderCollection { [HttpResponseHeader.WwwAuthenticate] = "Basic realm=\"" + uri.Host + "\"" };
            return response;
        }

        public override HttpStatusCode StatusCode => HttpStatusCode.Unauthorized;
        public override string StatusDescription => "Unauthorized";
        public override WebHeaderCollection Headers => _headers;
        public override Uri ResponseUri => _uri;
        public override long ContentLength => 0;
        public override string ContentType => "";
        public override Stream GetResponseStream() => new MemoryStream(new byte[0]);
        public override void Close() { }
    }
}
