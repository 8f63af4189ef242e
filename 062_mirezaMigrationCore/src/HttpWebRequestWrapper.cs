/*
 * Wraps one HttpWebRequest behind IHttpWebRequestWrapper so callers can configure and send a
 * request through an interface. The constructor creates the request from the URL, and most
 * properties pass straight through to it. From and To are kept only in fields of the wrapper and
 * are never applied to the request; only AddRange sets a byte range on it. GetResponse sends the
 * request and wraps the result in an HttpWebResponseWrapper.
 */
using System;
using System.IO;
using System.Net;

namespace mireza.Migration.Core {

    public class HttpWebRequestWrapper : IHttpWebRequestWrapper {
        private readonly HttpWebRequest httpWebRequestValue;
        private readonly Uri uriValue;
        private long fromValue;
        private long toValue;

        public HttpWebRequestWrapper(Uri url) {
            this.uriValue = url;
            // WebRequest.Create returns the base WebRequest type, so this cast assumes an http or
            // https URL. Other schemes such as file throw InvalidCastException here.
            this.httpWebRequestValue = (HttpWebRequest)WebRequest.Create(url);
        }

        public Uri Uri {
            get { return uriValue; }
        }

        public long To {
            get { return toValue; }
            set { toValue = value; }
        }

        public Stream GetRequestStream() {
            return this.httpWebRequestValue.GetRequestStream();
        }

        public string Method {
            get { return this.httpWebRequestValue.Method; }
            set { this.httpWebRequestValue.Method = value; }
        }

        public string UserAgent {
            get { return this.httpWebRequestValue.UserAgent; }
            set { this.httpWebRequestValue.UserAgent = value; }
        }

        /// <summary>
        /// Adds a Range header for the inclusive span from..to. For example, AddRange(0, 1023) asks
        /// for the first 1024 bytes. It does not update From or To.
        /// </summary>
        public void AddRange(long from, long to) {
            httpWebRequestValue.AddRange(from, to);
        }

        public bool KeepAlive {
            get { return this.httpWebRequestValue.KeepAlive; }
            set { this.httpWebRequestValue.KeepAlive = value; }
        }

        public string ContentType {
            get { return this.httpWebRequestValue.ContentType; }
            set { this.httpWebRequestValue.ContentType = value; }
        }

        public long From {
            get { return fromValue; }
            set { fromValue = value; }
        }

        public int Timeout {
            get { return this.httpWebRequestValue.Timeout; }
            set { this.httpWebRequestValue.Timeout = value; }
        }

        public WebHeaderCollection Headers {
            get { return this.httpWebRequestValue.Headers; }
            set { this.httpWebRequestValue.Headers = value; }
        }

        /// <summary>
        /// The request is sent here. A non-success status makes GetResponse throw WebException
        /// instead of returning a response.
        /// </summary>
        public IHttpWebResponseWrapper GetResponse() {
            return new HttpWebResponseWrapper(this.httpWebRequestValue.GetResponse());
        }
    }
}
