using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Tests.CloudConfig
{
    /// <summary>The portal's Cloud Config API on a free 127.0.0.1 port: answers GetSettings with the
    /// given body and records each SetCloudConfigLog post.</summary>
    internal sealed class CloudConfigApiStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _settingsBody;

        public CloudConfigApiStandIn(string settingsBody)
        {
            _settingsBody = settingsBody;
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            Port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            _listener.Start();
            Task.Run(Serve);
        }

        public int Port { get; }

        public List<string> Posted { get; } = new List<string>();

        public List<string> Requested { get; } = new List<string>();

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                string body;
                using (var reader = new StreamReader(context.Request.InputStream))
                    body = reader.ReadToEnd();
                lock (Requested) Requested.Add(context.Request.Url.PathAndQuery);
                var answer = _settingsBody;
                if (context.Request.HttpMethod == "POST")
                {
                    lock (Posted) Posted.Add(body);
                    answer = "{\"Status\":{\"Success\":true},\"Value\":true}";
                }
                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }
}
