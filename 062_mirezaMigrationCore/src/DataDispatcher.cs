/*
 * Posts any object as camel-cased JSON to a URL through RestSharp, optionally gzip-compressed, and
 * reports success as a bool. Send and SendAsync share one path: GetArray serializes and may
 * compress, CreateRestRequest sets the headers and body, then the response status decides the
 * result. Neither method throws: any exception is logged and turned into false, so callers see
 * true only for an HTTP 200 answer.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using mireza.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NLog;
using RestSharp;

namespace mireza.Migration.Core
{
    public class DataDispatcher : IDataDispatcher
    {
        public DataDispatcher()
        {
        }

        private static readonly Logger Logger =
            LogManager.GetLogger(nameof(DataDispatcher));

        /// <summary>
        /// The blocking variant; CreateRestRequest sets the method to POST, so Execute posts the
        /// body.
        /// </summary>
        public bool Send<T>(T data, string url, bool gzipData = false)
        {
            try
            {
                var sendData = GetArray(data, gzipData);
                var client = new RestClient(url) { UserAgent = VersionHelper.GetUserAgent() };
                var request = CreateRestRequest(gzipData, sendData);
                Logger.Debug($"Dispatch message to {url}");
                var response = client.Execute(request);
                Logger.Debug($"Response status: {response.StatusCode.ToString("G")}");

                // Only 200 counts as success; other success codes such as 201 or 204 return false.
                return response.StatusCode == HttpStatusCode.OK;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Unable to dispatch message to {url}");
                return false;
            }
        }

        public async Task<bool> SendAsync<T>(T data, string url, bool gzipData = false)
        {
            try
            {
                var sendData = GetArray(data, gzipData);
                var client = new RestClient(url) { UserAgent = VersionHelper.GetUserAgent() };
                var request = CreateRestRequest(gzipData, sendData);
                Logger.Debug($"Dispatch message to {url}");
                // ConfigureAwait(false) resumes on a pool thread, so a caller that blocks on this
                // task from a UI or synchronization context does not deadlock.
                var response = await client.ExecutePostAsync(request).ConfigureAwait(false);
                Logger.Debug($"Response status: {response.StatusCode.ToString("G")}");

                return response.StatusCode == HttpStatusCode.OK;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Unable to dispatch message to {url}");
                return false;
            }
        }

        /// <summary>
        /// Nulls are omitted and names camel-cased: an object with UserName "a" and a null Email
        /// becomes {"userName":"a"}.
        /// </summary>
        private byte[] GetArray<T>(T data, bool gzipData)
        {
            var sendData = JsonConvert.SerializeObject(data, Formatting.None, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            });
            var encodedData = Encoding.UTF8.GetBytes(sendData);
            byte[] byteArray;
            if (gzipData)
                using (var stream = new MemoryStream())
                {
                    // leaveOpen is true so the MemoryStream survives when the gzip stream is
                    // disposed; that disposal writes the gzip trailer, so the bytes are read only
                    // afterwards.
                    using (var gzip =
                        new GZipStream(stream, CompressionMode.Compress, true))
                    {
                        gzip.Write(encodedData, 0, encodedData.Length);
                    }

                    stream.Position = 0;
                    byteArray = new byte[stream.Length];
                    stream.Read(byteArray, 0, byteArray.Length);
                }
            else byteArray = encodedData;

            return byteArray;
        }

        /// <summary>
        /// The gzip branch labels the body as JSON and advertises gzip in both directions.
        /// </summary>
        private RestRequest CreateRestRequest(bool gzipData, byte[] data)
        {
            var request = new RestRequest { Method = Method.POST };
            if (gzipData)
            {
                request.AddHeader("Accept-Encoding", "gzip");
                request.AddHeader("Content-Encoding", "gzip");
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", data, ParameterType.RequestBody);
            }
            else
            {
                request.AddHeader("Content-Type", "text/xml");
                request.AddParameter("text/xml", data, ParameterType.RequestBody);
            }

            return request;
        }
    }
}
