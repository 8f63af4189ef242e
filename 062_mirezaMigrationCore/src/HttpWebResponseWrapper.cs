/*
 * Wraps a WebResponse behind IHttpWebResponseWrapper, exposing its HTTP status code, its raw
 * stream and its whole body as text.
 */
using System.IO;
using System.Net;

namespace mireza.Migration.Core {

    public class HttpWebResponseWrapper : IHttpWebResponseWrapper {
        private readonly WebResponse webResponseValue;

        public HttpWebResponseWrapper(WebResponse webResponse) {
            this.webResponseValue = webResponse;
        }

        public HttpStatusCode StatusCode {
            // The cast requires an HTTP response; other WebResponse types throw
            // InvalidCastException.
            get { return ((HttpWebResponse)this.webResponseValue).StatusCode; }
        }

        public Stream GetResponseStream() {
            return this.webResponseValue.GetResponseStream();
        }

        /// <summary>
        /// Disposing the reader closes the response stream, so the body cannot be read again
        /// afterwards.
        /// </summary>
        public string GetContent() {
            using (var s = new StreamReader(this.webResponseValue.GetResponseStream()))
                return s.ReadToEnd();
        }
    }
}
