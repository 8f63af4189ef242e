// Stand-in for Google Cloud Storage (the JSON API that the served Google.Apis.Storage.v1 StorageService and
// Google.Cloud.Storage.V1 StorageClient call): buckets are folders under <LocalStandInSettings.Root>/storage, each
// object is <escaped name>.json (its resource) and <escaped name>.media (its content) in the bucket's folder "o".
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Http;
using Google.Apis.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Google.Apis.LocalStandIn
{
    /// <summary>Points a Cloud Storage client at the stand-in.</summary>
    public static class StandInStorage
    {
        /// <summary>Whether a stand-in folder is named (env GOOGLE_STANDIN_ROOT or app setting GoogleStandInRoot).</summary>
        public static bool Configured
        {
            get
            {
                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GOOGLE_STANDIN_ROOT"))) return true;
                try { return !string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["GoogleStandInRoot"]); }
                catch { return false; }
            }
        }

        /// <summary>An initializer whose HTTP client ends in the local store; the stand-in needs no sign-in.</summary>
        public static BaseClientService.Initializer Prepare(BaseClientService.Initializer initializer)
        {
            return new BaseClientService.Initializer
            {
                ApplicationName = initializer?.ApplicationName,
                GZipEnabled = false,
                HttpClientFactory = new StorageHttpClientFactory(),
                DefaultExponentialBackOffPolicy = initializer?.DefaultExponentialBackOffPolicy ?? ExponentialBackOffPolicy.UnsuccessfulResponse503,
            };
        }

        private sealed class StorageHttpClientFactory : HttpClientFactory
        {
            protected override HttpMessageHandler CreateHandler(CreateHttpClientArgs args) => new LocalStorageHandler();
        }
    }

    /// <summary>The folder store behind the Cloud Storage stand-in.</summary>
    public sealed class LocalStorageHandler : HttpMessageHandler
    {
        private static readonly object Sync = new object();
        private static readonly ConcurrentDictionary<string, Upload> Sessions = new ConcurrentDictionary<string, Upload>();

        private sealed class Upload
        {
            public string Bucket;
            public JObject Resource;
            public MemoryStream Data = new MemoryStream();
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            byte[] body = request.Content == null ? new byte[0] : await request.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            string range = request.Content?.Headers.ContentRange?.ToString();
            string contentType = request.Content?.Headers.ContentType?.MediaType;
            HttpResponseMessage response;
            try
            {
                lock (Sync) response = Dispatch(request.Method.Method, request.RequestUri, body, range, contentType);
            }
            catch (StorageError e)
            {
                response = Error(e.Status, e.Message);
            }
            response.RequestMessage = request;
            return response;
        }

        private static HttpResponseMessage Dispatch(string method, Uri uri, byte[] body, string range, string contentType)
        {
            // The path stays escaped up to the object name: names hold '/' (sent as %2F).
            string raw = uri.OriginalString;
            int start = raw.IndexOf("//", StringComparison.Ordinal);
            raw = raw.Substring(raw.IndexOf('/', start < 0 ? 0 : start + 2) + 1);
            int q = raw.IndexOf('?');
            var query = ParseQuery(q < 0 ? string.Empty : raw.Substring(q + 1));
            var segments = (q < 0 ? raw : raw.Substring(0, q)).Split('/').ToList();
            if (segments.Count >= 2 && segments[0] == "upload" && segments[1] == "session")
                return Continue(segments[2], body, range);
            bool upload = segments[0] == "upload";
            int v1 = segments.IndexOf("v1");
            if (v1 < 0 || v1 + 1 >= segments.Count || segments[v1 + 1] != "b")
                throw new StorageError(HttpStatusCode.NotFound, "Not served: " + uri.AbsolutePath);
            var path = segments.Skip(v1 + 2).Select(Uri.UnescapeDataString).ToList();

            if (path.Count == 0)
            {
                if (method != "POST") throw new StorageError(HttpStatusCode.MethodNotAllowed, method + " b");
                var bucket = ParseBody(body);
                string name = (string)bucket["name"];
                Directory.CreateDirectory(Path.Combine(BucketFolder(name), "o"));
                return Json(BucketResource(name));
            }
            string bucketName = path[0];
            if (!Directory.Exists(BucketFolder(bucketName)))
                throw new StorageError(HttpStatusCode.NotFound, "The specified bucket does not exist: " + bucketName);
            if (path.Count == 1)
                return Json(BucketResource(bucketName));
            if (path[1] != "o") throw new StorageError(HttpStatusCode.NotFound, "Not served: " + uri.AbsolutePath);
            if (upload)
                return Start(bucketName, query, body, contentType);
            if (path.Count == 2)
                return Json(List(bucketName, query));
            string objectName = string.Join("/", path.Skip(2));
            switch (method)
            {
                case "GET":
                    var resource = Load(bucketName, objectName);
                    if (query.TryGetValue("alt", out var alt) && alt == "media")
                        return Media(bucketName, objectName, resource);
                    return Json(resource);
                case "DELETE":
                    Load(bucketName, objectName);
                    File.Delete(ObjectFile(bucketName, objectName, ".json"));
                    File.Delete(ObjectFile(bucketName, objectName, ".media"));
                    return new HttpResponseMessage(HttpStatusCode.NoContent) { Content = new StringContent(string.Empty) };
                case "PATCH":
                    var patched = Load(bucketName, objectName);
                    patched.Merge(ParseBody(body), new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
                    File.WriteAllText(ObjectFile(bucketName, objectName, ".json"), patched.ToString(Formatting.Indented));
                    return Json(patched);
            }
            throw new StorageError(HttpStatusCode.MethodNotAllowed, method + " is not served");
        }

        // ---------------------------------------------------------------- objects
        private static string BucketFolder(string bucket) => Path.Combine(LocalStandInSettings.Root, "storage", bucket);

        private static string ObjectFile(string bucket, string name, string extension)
            => Path.Combine(BucketFolder(bucket), "o", Uri.EscapeDataString(name) + extension);

        private static JObject BucketResource(string name)
            => new JObject { ["kind"] = "storage#bucket", ["id"] = name, ["name"] = name, ["location"] = "LOCAL", ["storageClass"] = "STANDARD" };

        private static JObject Load(string bucket, string name)
        {
            string file = ObjectFile(bucket, name, ".json");
            if (!File.Exists(file)) throw new StorageError(HttpStatusCode.NotFound, "No such object: " + bucket + "/" + name);
            return JObject.Parse(File.ReadAllText(file));
        }

        /// <summary>Objects in name order, filtered by prefix (and folded at a delimiter), paged by the last name returned.</summary>
        private static JObject List(string bucket, Dictionary<string, string> query)
        {
            query.TryGetValue("prefix", out var prefix);
            query.TryGetValue("delimiter", out var delimiter);
            query.TryGetValue("pageToken", out var token);
            int size = query.TryGetValue("maxResults", out var max) && int.TryParse(max, out var n) && n > 0 ? n : 1000;
            var names = Directory.GetFiles(Path.Combine(BucketFolder(bucket), "o"), "*.json")
                .Select(f => Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(f)))
                .Where(name => string.IsNullOrEmpty(prefix) || name.StartsWith(prefix, StringComparison.Ordinal))
                .OrderBy(name => name, StringComparer.Ordinal).ToList();
            var items = new JArray();
            var prefixes = new SortedSet<string>(StringComparer.Ordinal);
            string last = null;
            foreach (var name in names.Where(name => token == null || string.CompareOrdinal(name, token) > 0))
            {
                if (items.Count + prefixes.Count >= size) break;
                last = name;
                int cut = string.IsNullOrEmpty(delimiter) ? -1 : name.IndexOf(delimiter, (prefix ?? string.Empty).Length, StringComparison.Ordinal);
                if (cut >= 0) prefixes.Add(name.Substring(0, cut + delimiter.Length));
                else items.Add(Load(bucket, name));
            }
            var result = new JObject { ["kind"] = "storage#objects", ["items"] = items };
            if (prefixes.Count > 0) result["prefixes"] = new JArray(prefixes);
            if (last != null && names.Any(name => string.CompareOrdinal(name, last) > 0)) result["nextPageToken"] = last;
            return result;
        }

        private static HttpResponseMessage Media(string bucket, string name, JObject resource)
        {
            byte[] content = File.ReadAllBytes(ObjectFile(bucket, name, ".media"));
            var r = new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(content) };
            r.Content.Headers.ContentType = MediaTypeHeaderValue.Parse((string)resource["contentType"] ?? "application/octet-stream");
            r.Headers.TryAddWithoutValidation("x-goog-hash", "crc32c=" + resource["crc32c"] + ",md5=" + resource["md5Hash"]);
            r.Headers.TryAddWithoutValidation("x-goog-generation", (string)resource["generation"]);
            return r;
        }

        private static JObject Store(string bucket, JObject resource, byte[] content)
        {
            string name = (string)resource["name"];
            if (string.IsNullOrEmpty(name)) throw new StorageError(HttpStatusCode.BadRequest, "Required: object name");
            string now = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
            long generation = DateTime.UtcNow.Ticks;
            resource["kind"] = "storage#object";
            resource["bucket"] = bucket;
            resource["generation"] = generation.ToString();
            resource["metageneration"] = "1";
            resource["id"] = bucket + "/" + name + "/" + generation;
            resource["size"] = content.LongLength.ToString();
            resource["contentType"] = (string)resource["contentType"] ?? "application/octet-stream";
            using (var md5 = System.Security.Cryptography.MD5.Create())
                resource["md5Hash"] = Convert.ToBase64String(md5.ComputeHash(content));
            resource["crc32c"] = Convert.ToBase64String(Crc32c(content));
            resource["timeCreated"] = now;
            resource["updated"] = now;
            resource["selfLink"] = LocalStandInSettings.Host + "storage/v1/b/" + bucket + "/o/" + Uri.EscapeDataString(name);
            resource["mediaLink"] = LocalStandInSettings.Host + "download/storage/v1/b/" + bucket + "/o/" + Uri.EscapeDataString(name) + "?generation=" + generation + "&alt=media";
            File.WriteAllBytes(ObjectFile(bucket, name, ".media"), content);
            File.WriteAllText(ObjectFile(bucket, name, ".json"), resource.ToString(Formatting.Indented));
            return resource;
        }

        /// <summary>CRC32C (Castagnoli) of the content, big-endian, as Cloud Storage reports it.</summary>
        private static byte[] Crc32c(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x82F63B78 : crc >> 1;
            }
            crc ^= 0xFFFFFFFF;
            return new[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc };
        }

        // ---------------------------------------------------------------- uploads (media, multipart, resumable)
        private static HttpResponseMessage Start(string bucket, Dictionary<string, string> query, byte[] body, string contentType)
        {
            query.TryGetValue("uploadType", out var uploadType);
            if (uploadType == "resumable")
            {
                var resource = ParseBody(body);
                if (resource["name"] == null && query.TryGetValue("name", out var n)) resource["name"] = n;
                string id = Guid.NewGuid().ToString("N");
                Sessions[id] = new Upload { Bucket = bucket, Resource = resource };
                var r = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(string.Empty) };
                r.Headers.Location = new Uri(LocalStandInSettings.Host + "upload/session/" + id);
                return r;
            }
            if (uploadType == "multipart")
                throw new StorageError(HttpStatusCode.BadRequest, "multipart uploads are not served; use resumable");
            var media = new JObject { ["contentType"] = contentType };
            if (query.TryGetValue("name", out var name)) media["name"] = name;
            return Json(Store(bucket, media, body));
        }

        private static HttpResponseMessage Continue(string id, byte[] body, string range)
        {
            if (!Sessions.TryGetValue(id, out var session)) throw new StorageError(HttpStatusCode.NotFound, "Upload session not found");
            session.Data.Write(body, 0, body.Length);
            long total = -1;
            if (range != null)
            {
                string t = range.Substring(range.LastIndexOf('/') + 1);
                if (t != "*") long.TryParse(t, out total);
            }
            if (total < 0 || session.Data.Length < total)
            {
                var partial = new HttpResponseMessage((HttpStatusCode)308) { Content = new StringContent(string.Empty) };
                if (session.Data.Length > 0) partial.Headers.TryAddWithoutValidation("Range", "bytes=0-" + (session.Data.Length - 1));
                return partial;
            }
            Sessions.TryRemove(id, out _);
            return Json(Store(session.Bucket, session.Resource, session.Data.ToArray()));
        }

        // ---------------------------------------------------------------- helpers
        private static JObject ParseBody(byte[] body)
        {
            string text = body == null ? string.Empty : Encoding.UTF8.GetString(body).Trim();
            return text.StartsWith("{", StringComparison.Ordinal) ? JObject.Parse(text) : new JObject();
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                result[key] = eq < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
            return result;
        }

        private static HttpResponseMessage Json(JObject value)
        {
            var r = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(value.ToString(Formatting.None), Encoding.UTF8) };
            r.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json; charset=UTF-8");
            return r;
        }

        private static HttpResponseMessage Error(HttpStatusCode status, string message)
        {
            var error = new JObject
            {
                ["error"] = new JObject
                {
                    ["code"] = (int)status,
                    ["message"] = message,
                    ["errors"] = new JArray(new JObject { ["domain"] = "global", ["reason"] = status == HttpStatusCode.NotFound ? "notFound" : "invalid", ["message"] = message })
                }
            };
            var r = Json(error);
            r.StatusCode = status;
            return r;
        }

        private sealed class StorageError : Exception
        {
            public readonly HttpStatusCode Status;
            public StorageError(HttpStatusCode status, string message) : base(message) { Status = status; }
        }
    }
}
