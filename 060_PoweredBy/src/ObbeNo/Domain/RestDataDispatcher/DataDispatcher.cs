/*
 * Serializes an object to camel-cased JSON, optionally gzip-compresses it, and posts the bytes as
 * the body of an HTTP request to a given URL, reporting success as a boolean. Both send methods
 * follow the same path: SerializeData produces the bytes, BuildRequestSync wraps them in a POST
 * request whose encoding headers match the gzip flag, and a new RestClient executes it. Only a 200
 * status counts as success, and any exception is logged and turned into false.
 */
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading.Tasks;
using mireza.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using RestSharp;
using NLog;

namespace PoweredBy.Domain.RestDataDispatcher
{
    public class DataDispatcher : IDataDispatcher
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(DataDispatcher).FullName);
        /// <summary>
        /// Returns true only for HTTP 200, so 201 or 204 also yield false. Serialization,
        /// compression and network exceptions are logged here rather than thrown to the caller.
        /// </summary>
        public bool Send<T>(T data, string url, bool gzipData = false)
        {
            try
            {
                var serializedData = SerializeData(data, gzipData);
                // A fresh client is built on every call, so no client state carries over between
                // sends.
                var client = new RestClient(url);
                client.UserAgent = VersionHelper.GetUserAgent();
                var request = BuildRequestSync(gzipData, serializedData);
                logger.Debug("Sending request to {url}", url);
                var response = client.Execute(request);
                logger.Debug("Finished sending request. The response status code is: {StatusCode}", response.StatusCode.ToString("G"));
                return response.StatusCode == HttpStatusCode.OK;
            }
            catch (System.Exception ex)
            {
                logger.Error(ex, "Error while sending data request to " + url);
                return false;
            }
        }
        /// <summary>
        /// Same flow as Send but awaits the POST, and ConfigureAwait(false) avoids resuming on the
        /// caller's synchronization context.
        /// </summary>
        public async Task<bool> SendAsync<T>(T data, string url, bool gzipData = false)
        {
            try
            {
                var serializedData = SerializeData(data, gzipData);
                var client = new RestClient(url);
                client.UserAgent = VersionHelper.GetUserAgent();
                var request = BuildRequestSync(gzipData, serializedData);
                logger.Debug("Sending request to {url}", url);
                var response = await client.ExecutePostAsync(request).ConfigureAwait(false);
                logger.Debug("Finished sending request. The response status code is: {StatusCode}", response.StatusCode.ToString("G"));
                return response.StatusCode == HttpStatusCode.OK;
            }
            catch (System.Exception ex)
            {
                logger.Error(ex, "Error while sending data request to " + url);
                return false;
            }
        }

        /// <summary>
        /// Null-valued properties are dropped and names are camel-cased, so an object with Name =
        /// null and Count = 2 becomes {"count":2} before UTF-8 encoding.
        /// </summary>
        private byte[] SerializeData<T>(T data, bool shouldZip)
        {
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };

            var stringified = JsonConvert.SerializeObject(data, Formatting.None, settings);
            var bytes = System.Text.Encoding.UTF8.GetBytes(stringified);
            byte[] resultedBytes;
            if (shouldZip)
            {
                using (var memoryStream = new MemoryStream())
                {
                    // leaveOpen keeps memoryStream usable once the gzip stream is disposed.
                    // Disposal writes the final compressed block and footer, so reading inside
                    // this block would return truncated data.
                    using (var compressionStream = new GZipStream(memoryStream, CompressionMode.Compress, leaveOpen: true))
                    {
                        compressionStream.Write(bytes, 0, bytes.Length);
                    }
                    // Rewinds after writing so the read copies the compressed output from its
                    // first byte.
                    memoryStream.Position = 0;
                    resultedBytes = new byte[memoryStream.Length];
                    memoryStream.Read(resultedBytes, 0, resultedBytes.Length);
                }
            }
            else
            {
                resultedBytes = bytes;
            }
            return resultedBytes;
        }

        /// <summary>
        /// The headers and the body content type follow the flag: gzip bodies are sent as
        /// application/zip, and plain bodies as application/json with identity encoding.
        /// </summary>
        private RestRequest BuildRequestSync(bool useGZIP, byte[] data)
        {
            var request = new RestRequest { Method = Method.POST };
            if (useGZIP)
            {
                request.AddHeader("x-content-type-options", "compress, identity");
                request.AddHeader("Accept-Encoding", "compress, identity");
                request.AddHeader("Content-Encoding", "gzip");
                request.AddParameter("application/zip", data, ParameterType.RequestBody);
            }
            else
            {
                request.AddHeader("Content-Encoding", "identity");
                request.AddParameter("application/json", data, ParameterType.RequestBody);
            }
            return request;
        }
    }
}
