/*
 * Builds one configured HttpWebRequestWrapper per call. It sets the method, keep-alive, timeout
 * and From/To values, copies across only the headers named in the allowed list, and then applies
 * the byte range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace mireza.Migration.Core {
    public class HttpWebRequestWrapperFactory : IHttpWebRequestWrapperFactory {
        /// <summary>
        /// Holds the most recently built wrapper; each call overwrites it.
        /// </summary>
        private IHttpWebRequestWrapper httpWebRequestWrapper;

        public HttpWebRequestWrapperFactory() {
        }

        public IHttpWebRequestWrapper GetHttpWebRequestWrapper(Uri uri, string method, bool keepAlive, long from, long to, WebHeaderCollection headers, List<string> allowedHeaders, int timeout) {
            httpWebRequestWrapper = new HttpWebRequestWrapper(uri) { KeepAlive = keepAlive, Method = method, From = from, To = to, Timeout = timeout };

            // Names are matched with List.Contains, which is case-sensitive. An allowed "Accept"
            // skips a header keyed "accept".
            foreach (var key in headers.AllKeys.Where(allowedHeaders.Contains))
                httpWebRequestWrapper.Headers.Add(key, headers[key]);

            httpWebRequestWrapper.AddRange(from, to);

            return httpWebRequestWrapper;
        }
    }
}
