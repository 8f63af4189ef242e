using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace mireza.Migration.Core
{
    /// <summary>
    /// A web request that can be replaced in tests.
    /// </summary>
    public interface IHttpWebRequestWrapper
    {
        Uri Uri { get; }

        long From { get; set; }

        long To { get; set; }

        string Method { get; set; }

        string UserAgent { get; set; }

        bool KeepAlive { get; set; }

        string ContentType { get; set; }

        int Timeout { get; set; }

        WebHeaderCollection Headers { get; set; }

        Stream GetRequestStream();

        void AddRange(long from, long to);

        IHttpWebResponseWrapper GetResponse();
    }

    /// <summary>
    /// The response of an <see cref="IHttpWebRequestWrapper"/>.
    /// </summary>
    public interface IHttpWebResponseWrapper
    {
        HttpStatusCode StatusCode { get; }

        Stream GetResponseStream();

        string GetContent();
    }

    /// <summary>
    /// Builds <see cref="IHttpWebRequestWrapper"/> instances.
    /// </summary>
    public interface IHttpWebRequestWrapperFactory
    {
        IHttpWebRequestWrapper GetHttpWebRequestWrapper(Uri uri, string method, bool keepAlive, long from, long to,
            WebHeaderCollection headers, List<string> allowedHeaders, int timeout);
    }
}
