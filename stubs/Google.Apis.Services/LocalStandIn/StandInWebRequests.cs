// Stand-in for Google's REST hosts reached by plain HttpWebRequest (the Gmail raw import, insert and
// get calls of the connector): requests to https://www.googleapis.com/ and https://gmail.googleapis.com/
// are sent to a listener on 127.0.0.1 that answers them from the same folder store as the service
// clients (LocalGoogleHandler).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Threading;

namespace Google.Apis.LocalStandIn
{
    public static class StandInWebRequests
    {
        private static readonly object Sync = new object();
        private static readonly string[] Hosts = { "https://www.googleapis.com/", "https://gmail.googleapis.com/" };
        private static HttpListener listener;
        private static int port;

        /// <summary>The local address that answers for Google's hosts (starts the listener on first use).</summary>
        public static string LocalPrefix
        {
            get { EnsureRegistered(); return "http://127.0.0.1:" + port + "/"; }
        }

        /// <summary>Starts the listener and routes Google's hosts to it; later calls do nothing.</summary>
        public static void EnsureRegistered()
        {
            lock (Sync)
            {
                if (listener != null) return;
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();

                listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                var thread = new Thread(Serve) { IsBackground = true, Name = "google-standin-http" };
                thread.Start();

                var creator = new Creator();
                foreach (var host in Hosts) WebRequest.RegisterPrefix(host, creator);
            }
        }

        private sealed class Creator : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                // Same path and query, sent to the local listener.
                return WebRequest.CreateHttp("http://127.0.0.1:" + port + uri.PathAndQuery);
            }
        }

        private static void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            try
            {
                var request = context.Request;
                byte[] body;
                using (var buffer = new MemoryStream())
                {
                    request.InputStream.CopyTo(buffer);
                    body = buffer.ToArray();
                }

                var message = new HttpRequestMessage(new HttpMethod(request.HttpMethod), new Uri(new Uri(Hosts[0]), request.RawUrl));
                if (body.Length > 0 || request.HttpMethod == "POST" || request.HttpMethod == "PUT" || request.HttpMethod == "PATCH")
                {
                    message.Content = new ByteArrayContent(body);
                    if (!string.IsNullOrEmpty(request.ContentType))
                        message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(request.ContentType);
                }
                foreach (string name in request.Headers.AllKeys)
                {
                    if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) || name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
                    message.Headers.TryAddWithoutValidation(name, request.Headers[name]);
                }

                using (var client = new HttpClient(new LocalGoogleHandler(null)))
                using (var answer = client.SendAsync(message).GetAwaiter().GetResult())
                {
                    var response = context.Response;
                    response.StatusCode = (int)answer.StatusCode;
                    byte[] content = answer.Content == null ? new byte[0] : answer.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    if (answer.Content?.Headers.ContentType != null) response.ContentType = answer.Content.Headers.ContentType.ToString();
                    if (answer.Headers.Location != null)
                        response.Headers["Location"] = answer.Headers.Location.ToString().Replace(LocalStandInSettings.Host, LocalPrefix);
                    response.ContentLength64 = content.Length;
                    response.OutputStream.Write(content, 0, content.Length);
                    response.OutputStream.Close();
                }
            }
            catch (Exception e)
            {
                try
                {
                    context.Response.StatusCode = 500;
                    var text = System.Text.Encoding.UTF8.GetBytes(e.Message);
                    context.Response.OutputStream.Write(text, 0, text.Length);
                    context.Response.OutputStream.Close();
                }
                catch (Exception) { }
            }
        }
    }
}
