// Stand-in for the Google Data (GData) client library, namespace Google.GData.Client: Atom feeds and entries,
// queries, the service with its request factory and OAuth2 sign-in. The service keeps every feed in a folder on
// this machine (GDataStore.Root); nothing is sent to Google.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;

namespace Google.GData.Client
{
    /// <summary>Where the feeds live: env GDATA_STANDIN_ROOT, app setting GDataStandInRoot, else LocalAppData.</summary>
    public static class GDataStore
    {
        private static string root;
        private static readonly object Sync = new object();
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore,
        };

        public static string Root
        {
            get
            {
                if (root != null) return root;
                string r = Environment.GetEnvironmentVariable("GDATA_STANDIN_ROOT");
                if (string.IsNullOrEmpty(r))
                {
                    try { r = System.Configuration.ConfigurationManager.AppSettings["GDataStandInRoot"]; } catch { r = null; }
                }
                if (string.IsNullOrEmpty(r))
                    r = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "gdata-standin");
                Directory.CreateDirectory(r);
                return root = r;
            }
            set { root = value; }
        }

        /// <summary>The folder of a feed: host and path of its URI, without query.</summary>
        public static string FeedFolder(Uri feedUri)
        {
            var parts = new[] { feedUri.Host }.Concat(feedUri.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                .Select(p => Safe(Uri.UnescapeDataString(p)));
            return Path.Combine(new[] { Root }.Concat(parts).ToArray());
        }

        public static string Safe(string s)
        {
            foreach (var c in Path.GetInvalidFileNameChars()) s = s.Replace(c, '_');
            return s;
        }

        public static void Save(string folder, string id, AtomEntry entry)
        {
            lock (Sync)
            {
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, Safe(id) + ".json"), JsonConvert.SerializeObject(new Stored { Entry = entry }, Formatting.Indented, Settings));
            }
        }

        public static List<AtomEntry> Load(string folder)
        {
            lock (Sync)
            {
                if (!Directory.Exists(folder)) return new List<AtomEntry>();
                return Directory.GetFiles(folder, "*.json").OrderBy(File.GetCreationTimeUtc).ThenBy(f => f, StringComparer.Ordinal)
                    .Select(f => JsonConvert.DeserializeObject<Stored>(File.ReadAllText(f), Settings).Entry).ToList();
            }
        }

        public static bool Delete(string folder, string id)
        {
            lock (Sync)
            {
                string file = Path.Combine(folder, Safe(id) + ".json");
                if (!File.Exists(file)) return false;
                File.Delete(file);
                return true;
            }
        }

        private sealed class Stored
        {
            public AtomEntry Entry { get; set; }
        }
    }

    public class AtomUri
    {
        public AtomUri() { }
        public AtomUri(string uri) { Content = uri; }
        public AtomUri(Uri uri) { Content = uri?.ToString(); }
        public static implicit operator AtomUri(string uri) => uri == null ? null : new AtomUri(uri);
        public string Content { get; set; }
        public override string ToString() => Content;
    }

    public class AtomTextConstruct
    {
        public AtomTextConstruct() { }
        public AtomTextConstruct(string text) { Text = text; }
        public string Text { get; set; }
        public string Type { get; set; }
    }

    public class AtomContent
    {
        public string Content { get; set; }
        public string Type { get; set; }
        public AtomUri Src { get; set; }
    }

    public class AtomPerson
    {
        public AtomPerson() { }
        public AtomPerson(string name) { Name = name; }
        public string Name { get; set; }
        public string Email { get; set; }
        public AtomUri Uri { get; set; }
    }

    public class AtomCategory
    {
        public AtomCategory() { }
        public AtomCategory(string term) { Term = term; }
        public AtomCategory(string term, AtomUri scheme) { Term = term; Scheme = scheme; }
        public string Term { get; set; }
        public AtomUri Scheme { get; set; }
        public string Label { get; set; }
    }

    public class AtomCategoryCollection : List<AtomCategory> { }

    public class AtomLink
    {
        public const string ATOM_REL_NEXT = "next";
        public const string ATOM_REL_PREV = "previous";
        public const string ATOM_REL_SELF = "self";
        public const string ATOM_REL_EDIT = "edit";
        public AtomLink() { }
        public AtomLink(string link) { HRef = new AtomUri(link); }
        public AtomLink(string type, string rel) { Type = type; Rel = rel; }
        public AtomUri HRef { get; set; }
        public string Rel { get; set; }
        public string Type { get; set; }
        public string Title { get; set; }
    }

    public class AtomLinkCollection : List<AtomLink>
    {
        public AtomLink FindService(string service, string type)
            => this.FirstOrDefault(l => l.Rel == service && (type == null || l.Type == type));
    }

    public class AtomId : AtomUri
    {
        public AtomId() { }
        public AtomId(string id) : base(id) { }
        public string AbsoluteUri => Content;
        public string Uri => Content;
    }

    /// <summary>Link relations and batch names used in feeds.</summary>
    public static class AtomService
    {
        public static class Relations
        {
            public const string NextService = "next";
        }
    }

    public static class BaseNameTable
    {
        public const string ServiceNext = "next";
        public const string ServicePrev = "previous";
        public const string ServiceEdit = "edit";
        public const string ServiceBatch = "http://schemas.google.com/g/2005#batch";
        public const string ServicePost = "http://schemas.google.com/g/2005#post";
    }

    /// <summary>An extension element of an entry (the entry keeps them in ExtensionElements).</summary>
    public interface IExtensionElementFactory
    {
        string XmlName { get; }
        string XmlNameSpace { get; }
        string XmlPrefix { get; }
    }

    public class ExtensionList : List<IExtensionElementFactory>
    {
        public IExtensionElementFactory FindExtension(string localName, string ns)
            => this.FirstOrDefault(e => e.XmlName == localName && (ns == null || e.XmlNameSpace == ns));
    }

    public enum GDataBatchOperationType { Default, insert, update, delete, query }

    public class GDataBatchStatus
    {
        public int Code { get; set; }
        public string Reason { get; set; }
        public string Value { get; set; }
    }

    public class GDataBatchInterrupt
    {
        public string Reason { get; set; }
        public int Successes { get; set; }
        public int Failures { get; set; }
        public int Parsed { get; set; }
    }

    public class GDataBatchEntryData
    {
        public GDataBatchEntryData() { }
        public GDataBatchEntryData(string id, GDataBatchOperationType type) { Id = id; Type = type; }
        public GDataBatchEntryData(GDataBatchOperationType type) { Type = type; }
        public string Id { get; set; }
        public GDataBatchOperationType Type { get; set; }
        public GDataBatchStatus Status { get; set; }
        public GDataBatchInterrupt Interrupt { get; set; }
    }

    public abstract class AtomBase
    {
        public ExtensionList ExtensionElements { get; set; } = new ExtensionList();
    }

    public class AtomEntry : AtomBase
    {
        public AtomId Id { get; set; } = new AtomId();
        public AtomTextConstruct Title { get; set; } = new AtomTextConstruct();
        public AtomTextConstruct Summary { get; set; } = new AtomTextConstruct();
        public AtomContent Content { get; set; } = new AtomContent();
        public AtomLinkCollection Links { get; set; } = new AtomLinkCollection();
        public List<AtomPerson> Authors { get; set; } = new List<AtomPerson>();
        public AtomCategoryCollection Categories { get; set; } = new AtomCategoryCollection();
        public DateTime Updated { get; set; }
        public DateTime Published { get; set; }
        public AtomUri EditUri { get; set; }
        public AtomUri SelfUri { get; set; }
        public GDataBatchEntryData BatchData { get; set; }
        public string ETag { get; set; }

        [JsonIgnore]
        public Service Service { get; set; }

        [JsonIgnore]
        public AtomFeed Feed { get; set; }

        public AtomEntry Update() => Service.Update(this);

        public void Delete() => Service.Delete(this);

        /// <summary>Writes the entry to a stream (the stand-in's stored form).</summary>
        public void SaveToXml(Stream stream)
        {
            var writer = new StreamWriter(stream);
            writer.Write(JsonConvert.SerializeObject(this, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
            writer.Flush();
        }
    }

    public abstract class AbstractEntry : AtomEntry
    {
    }

    public class AtomEntryCollection : List<AtomEntry>
    {
    }

    public class AtomFeed : AtomBase
    {
        public AtomFeed() { }

        public AtomFeed(Uri uriBase, Service service)
        {
            Feed = uriBase?.ToString();
            Service = service;
        }

        /// <summary>A new, empty feed addressed like the given one (used for batches).</summary>
        public AtomFeed(AtomFeed originalFeed)
        {
            Feed = originalFeed?.Feed;
            Batch = originalFeed?.Batch;
            Service = originalFeed?.Service;
        }

        public string Feed { get; set; }
        public string Batch { get; set; }
        public string Post => Feed;
        public AtomId Id { get; set; } = new AtomId();
        public AtomTextConstruct Title { get; set; } = new AtomTextConstruct();
        public AtomLinkCollection Links { get; set; } = new AtomLinkCollection();
        public AtomEntryCollection Entries { get; } = new AtomEntryCollection();
        public int TotalResults { get; set; }
        public int StartIndex { get; set; }
        public int ItemsPerPage { get; set; }
        public DateTime Updated { get; set; }

        [JsonIgnore]
        public Service Service { get; set; }

        public AtomEntry Insert(AtomEntry entry) => Service.Insert(new Uri(Feed), entry);

        /// <summary>The kind of entry this feed holds; typed feeds override it.</summary>
        public virtual AtomEntry CreateFeedEntry() => new AtomEntry();
    }

    public abstract class AbstractFeed : AtomFeed
    {
        protected AbstractFeed(Uri uriBase, Service service) : base(uriBase, service) { }
    }

    public class FeedQuery
    {
        public FeedQuery() { }
        public FeedQuery(string baseUri) { Uri = new Uri(baseUri); }

        private Uri uri;

        /// <summary>The feed URI with the query's parameters; setting it reads start-index and max-results back.</summary>
        public Uri Uri
        {
            get
            {
                if (uri == null) return null;
                var parameters = new List<string>();
                if (StartIndex > 0) parameters.Add("start-index=" + StartIndex);
                if (NumberToRetrieve > 0) parameters.Add("max-results=" + NumberToRetrieve);
                if (!string.IsNullOrEmpty(Query)) parameters.Add("q=" + Uri.EscapeDataString(Query));
                if (!string.IsNullOrEmpty(ExtraParameters)) parameters.Add(ExtraParameters);
                var builder = new UriBuilder(uri) { Query = string.Join("&", parameters) };
                return builder.Uri;
            }
            set
            {
                if (value == null) { uri = null; return; }
                var builder = new UriBuilder(value) { Query = string.Empty };
                uri = builder.Uri;
                foreach (var pair in value.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var kv = pair.Split(new[] { '=' }, 2);
                    string v = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : string.Empty;
                    switch (kv[0])
                    {
                        case "start-index": int.TryParse(v, out var s); StartIndex = s; break;
                        case "max-results": int.TryParse(v, out var m); NumberToRetrieve = m; break;
                        case "q": Query = v; break;
                        default: ExtraParameters = string.IsNullOrEmpty(ExtraParameters) ? pair : ExtraParameters + "&" + pair; break;
                    }
                }
            }
        }

        public Uri BaseUri => uri;
        public int StartIndex { get; set; }
        public int NumberToRetrieve { get; set; }
        public string Query { get; set; }
        public string ExtraParameters { get; set; }
        public DateTime ModifiedSince { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Author { get; set; }
        public List<string> Categories { get; } = new List<string>();
    }

    public class LoggedException : Exception
    {
        public LoggedException() { }
        public LoggedException(string message) : base(message) { }
        public LoggedException(string message, Exception inner) : base(message, inner) { }
    }

    public class ClientFeedException : LoggedException
    {
        public ClientFeedException(string message) : base(message) { }
    }

    public class GDataRequestException : LoggedException
    {
        public GDataRequestException() { }
        public GDataRequestException(string message) : base(message) { }
        public GDataRequestException(string message, Exception inner) : base(message, inner) { }

        public GDataRequestException(string message, HttpStatusCode status, string responseString) : base(message, new Exception(responseString))
        {
            HttpStatusCode = status;
            ResponseString = responseString;
        }

        public string ResponseString { get; set; }
        public HttpStatusCode HttpStatusCode { get; set; }
        public WebResponse Response => null;
    }

    public class GDataForbiddenException : GDataRequestException
    {
        public GDataForbiddenException(string message) : base(message, HttpStatusCode.Forbidden, message) { }
    }

    public class GDataNotModifiedException : GDataRequestException
    {
        public GDataNotModifiedException(string message) : base(message, HttpStatusCode.NotModified, message) { }
    }

    public interface IGDataRequestFactory
    {
        string UserAgent { get; set; }
    }

    /// <summary>Connection settings of a service; the local store reads none of them but keeps them for callers.</summary>
    public class GDataRequestFactory : IGDataRequestFactory
    {
        public GDataRequestFactory(string userAgent) { UserAgent = userAgent; }
        public string UserAgent { get; set; }
        public List<string> CustomHeaders { get; } = new List<string>();
        public bool UseGZip { get; set; }
        public bool KeepAlive { get; set; }
        public bool UseSSL { get; set; }
        public int Timeout { get; set; }
        public IWebProxy Proxy { get; set; }
    }

    public class GDataGAuthRequestFactory : GDataRequestFactory
    {
        public GDataGAuthRequestFactory(string service, string applicationName) : base(applicationName) { Service = service; }
        public string Service { get; }
    }

    /// <summary>OAuth2 settings and the token that sign-in leaves on them.</summary>
    public class OAuth2Parameters
    {
        /// <summary>Google's REST hosts that the callers reach with plain web requests are answered by the local store.</summary>
        static OAuth2Parameters()
        {
            try { Google.Apis.LocalStandIn.StandInWebRequests.EnsureRegistered(); }
            catch (Exception) { /* no local listener: the plain requests then fail as unreachable hosts */ }
        }

        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string ResponseType { get; set; }
        public string User { get; set; }
        public string Scope { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string TokenType { get; set; }
        public DateTime TokenExpiry { get; set; }
        public string RedirectUri { get; set; }
        public string AccessCode { get; set; }
        public string AccessType { get; set; }
        public string ApprovalPrompt { get; set; }
        public System.Security.Cryptography.X509Certificates.X509Certificate2 Certificate { get; set; }
        public System.Security.Cryptography.RSA PrivateKey { get; set; }
        public Action<OAuth2Parameters> GetAccessTokenByExternalServiceAction { get; set; }
    }

    /// <summary>Told of each token that sign-in issues: account (user), scope, token, expiry.</summary>
    public delegate void OAuth2TokenObtained(string email, string scope, string token, DateTime expires);

    /// <summary>Google sign-in stand-in: issues a local token for the service account and user, valid for an hour.</summary>
    public static class OAuthUtil
    {
        public static void GetServiceAccountAccessToken(OAuth2Parameters parameters)
            => GetServiceAccountAccessToken(parameters, null);

        public static void GetServiceAccountAccessToken(OAuth2Parameters parameters, OAuth2TokenObtained tokenIssued)
        {
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            if (parameters.GetAccessTokenByExternalServiceAction != null)
            {
                parameters.GetAccessTokenByExternalServiceAction(parameters);
            }
            else
            {
                parameters.AccessToken = "standin." + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes((parameters.ClientId ?? string.Empty) + "|" + (parameters.User ?? string.Empty) + "|" + Guid.NewGuid().ToString("N")));
                parameters.TokenType = "Bearer";
                parameters.TokenExpiry = DateTime.Now.AddHours(1);
            }
            tokenIssued?.Invoke(parameters.User ?? parameters.ClientId, parameters.Scope, parameters.AccessToken, parameters.TokenExpiry);
        }

        public static void RefreshAccessToken(OAuth2Parameters parameters) => GetServiceAccountAccessToken(parameters, null);
    }

    public class GOAuth2RequestFactory : GDataRequestFactory
    {
        public GOAuth2RequestFactory(string service, string applicationName, OAuth2Parameters parameters) : base(applicationName)
        {
            Parameters = parameters;
        }

        public OAuth2Parameters Parameters { get; set; }
    }

    public class GOAuth2ServiceAccountRequestFactory : GOAuth2RequestFactory
    {
        public GOAuth2ServiceAccountRequestFactory(string service, string applicationName, OAuth2Parameters parameters)
            : this(service, applicationName, parameters, null) { }

        public GOAuth2ServiceAccountRequestFactory(string service, string applicationName, OAuth2Parameters parameters, OAuth2TokenObtained tokenIssued)
            : base(service, applicationName, parameters)
        {
            TokenIssued = tokenIssued;
        }

        public OAuth2TokenObtained TokenIssued { get; }
    }

    public class ServiceEventArgs : EventArgs
    {
        public ServiceEventArgs(Uri uri, Service service) { Uri = uri; Service = service; }
        public Uri Uri { get; }
        public Service Service { get; }
        public AtomFeed Feed { get; set; }
        public AtomEntry Entry { get; set; }
    }

    public delegate void ServiceEventHandler(object sender, ServiceEventArgs e);

    /// <summary>A GData service: queries, inserts, updates, deletes and batches against the local feed folders.</summary>
    public class Service
    {
        public Service() { }
        public Service(string applicationName) { ApplicationName = applicationName; }
        public Service(string serviceName, string applicationName) { ServiceIdentifier = serviceName; ApplicationName = applicationName; }

        public string ApplicationName { get; }
        public string ServiceIdentifier { get; }
        public IGDataRequestFactory RequestFactory { get; set; }
        public event ServiceEventHandler NewFeed;

        /// <summary>The typed feed for a feed URI; typed services override it.</summary>
        protected virtual AtomFeed CreateFeed(Uri uri) => new AtomFeed(uri, this);

        private void SignIn()
        {
            if (RequestFactory is GOAuth2RequestFactory oauth && oauth.Parameters != null
                && (string.IsNullOrEmpty(oauth.Parameters.AccessToken) || oauth.Parameters.TokenExpiry < DateTime.Now))
                OAuthUtil.GetServiceAccountAccessToken(oauth.Parameters, (oauth as GOAuth2ServiceAccountRequestFactory)?.TokenIssued);
        }

        public AtomFeed Query(FeedQuery feedQuery)
        {
            SignIn();
            var uri = feedQuery.BaseUri ?? throw new ArgumentNullException(nameof(feedQuery));
            var args = new ServiceEventArgs(uri, this);
            NewFeed?.Invoke(this, args);
            var feed = args.Feed ?? CreateFeed(uri);
            feed.Service = this;
            feed.Feed = uri.ToString();
            feed.Batch = uri.ToString().TrimEnd('/') + "/batch";
            var all = GDataStore.Load(GDataStore.FeedFolder(uri));
            if (!string.IsNullOrEmpty(feedQuery.Query))
                all = all.Where(e => (e.Title?.Text ?? string.Empty).IndexOf(feedQuery.Query, StringComparison.OrdinalIgnoreCase) >= 0
                                     || (e.Content?.Content ?? string.Empty).IndexOf(feedQuery.Query, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            int start = Math.Max(1, feedQuery.StartIndex);
            int count = feedQuery.NumberToRetrieve > 0 ? feedQuery.NumberToRetrieve : 25;
            foreach (var entry in all.Skip(start - 1).Take(count))
            {
                entry.Service = this;
                entry.Feed = feed;
                feed.Entries.Add(entry);
            }
            feed.TotalResults = all.Count;
            feed.StartIndex = start;
            feed.ItemsPerPage = count;
            if (start - 1 + count < all.Count)
            {
                var next = new FeedQuery { Uri = uri, StartIndex = start + count, NumberToRetrieve = count };
                feed.Links.Add(new AtomLink { Rel = AtomService.Relations.NextService, HRef = new AtomUri(next.Uri) });
            }
            return feed;
        }

        public TFeed Query<TFeed>(FeedQuery feedQuery) where TFeed : AtomFeed => (TFeed)Query(feedQuery);

        public Stream Query(Uri queryUri)
        {
            var feed = Query(new FeedQuery { Uri = queryUri });
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(JsonConvert.SerializeObject(feed.Entries, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        public AtomEntry Insert(Uri feedUri, AtomEntry newEntry)
        {
            SignIn();
            if (newEntry == null) throw new ArgumentNullException(nameof(newEntry));
            string id = Guid.NewGuid().ToString("N");
            string entryUri = feedUri.GetLeftPart(UriPartial.Path).TrimEnd('/') + "/" + id;
            newEntry.Id = new AtomId(entryUri);
            newEntry.EditUri = new AtomUri(entryUri);
            newEntry.SelfUri = new AtomUri(entryUri);
            newEntry.Updated = newEntry.Published = DateTime.UtcNow;
            newEntry.ETag = "\"" + Guid.NewGuid().ToString("N") + "\"";
            GDataStore.Save(GDataStore.FeedFolder(feedUri), id, newEntry);
            newEntry.Service = this;
            return newEntry;
        }

        public TEntry Insert<TEntry>(Uri feedUri, TEntry entry) where TEntry : AtomEntry => (TEntry)Insert(feedUri, (AtomEntry)entry);

        public AtomEntry Insert(AtomFeed feed, AtomEntry entry) => Insert(new Uri(feed.Feed), entry);

        public AtomEntry Update(AtomEntry entry)
        {
            SignIn();
            var (folder, id) = Locate(entry);
            if (!File.Exists(Path.Combine(folder, GDataStore.Safe(id) + ".json")))
                throw new GDataRequestException("Entry not found: " + entry.EditUri, HttpStatusCode.NotFound, "Entry not found");
            entry.Updated = DateTime.UtcNow;
            entry.ETag = "\"" + Guid.NewGuid().ToString("N") + "\"";
            GDataStore.Save(folder, id, entry);
            entry.Service = this;
            return entry;
        }

        public TEntry Update<TEntry>(TEntry entry) where TEntry : AtomEntry => (TEntry)Update((AtomEntry)entry);

        public void Delete(AtomEntry entry)
        {
            SignIn();
            var (folder, id) = Locate(entry);
            if (!GDataStore.Delete(folder, id))
                throw new GDataRequestException("Entry not found: " + entry.EditUri, HttpStatusCode.NotFound, "Entry not found");
        }

        public void Delete(Uri uri)
        {
            SignIn();
            string path = uri.GetLeftPart(UriPartial.Path).TrimEnd('/');
            int slash = path.LastIndexOf('/');
            if (!GDataStore.Delete(GDataStore.FeedFolder(new Uri(path.Substring(0, slash))), path.Substring(slash + 1)))
                throw new GDataRequestException("Entry not found: " + uri, HttpStatusCode.NotFound, "Entry not found");
        }

        /// <summary>Runs each entry's batch operation and answers with a feed of results (status 200/201/404).</summary>
        public AtomFeed Batch(AtomFeed feed, Uri batchUri)
        {
            SignIn();
            string target = batchUri.GetLeftPart(UriPartial.Path);
            if (target.EndsWith("/batch", StringComparison.Ordinal)) target = target.Substring(0, target.Length - "/batch".Length);
            var result = CreateFeed(new Uri(target));
            foreach (var entry in feed.Entries)
            {
                var data = entry.BatchData ?? new GDataBatchEntryData(GDataBatchOperationType.insert);
                AtomEntry answer = entry;
                var status = new GDataBatchStatus { Code = 200, Reason = "Success" };
                try
                {
                    switch (data.Type)
                    {
                        case GDataBatchOperationType.delete: Delete(entry); break;
                        case GDataBatchOperationType.update: answer = Update(entry); break;
                        case GDataBatchOperationType.query:
                            var (folder, id) = Locate(entry);
                            answer = GDataStore.Load(folder).FirstOrDefault(e => e.Id?.Content == entry.Id?.Content)
                                     ?? throw new GDataRequestException("Entry not found", HttpStatusCode.NotFound, "Entry not found");
                            break;
                        default:
                            answer = Insert(new Uri(target), entry);
                            status = new GDataBatchStatus { Code = 201, Reason = "Created" };
                            break;
                    }
                }
                catch (GDataRequestException e)
                {
                    status = new GDataBatchStatus { Code = (int)e.HttpStatusCode, Reason = e.Message };
                }
                answer.BatchData = new GDataBatchEntryData(data.Id, data.Type) { Status = status };
                result.Entries.Add(answer);
            }
            return result;
        }

        private static (string folder, string id) Locate(AtomEntry entry)
        {
            string uri = entry.EditUri?.Content ?? entry.Id?.Content;
            if (string.IsNullOrEmpty(uri)) throw new GDataRequestException("Entry has no edit URI", HttpStatusCode.BadRequest, "Entry has no edit URI");
            var u = new Uri(uri);
            string path = u.GetLeftPart(UriPartial.Path).TrimEnd('/');
            int slash = path.LastIndexOf('/');
            return (GDataStore.FeedFolder(new Uri(path.Substring(0, slash))), Uri.UnescapeDataString(path.Substring(slash + 1)));
        }
    }
}

namespace Google.GData.Client.ResumableUpload
{
    using Google.GData.Client;

    public class AsyncOperationCompletedEventArgs : EventArgs
    {
        public AsyncOperationCompletedEventArgs(AtomEntry entry, Exception error) { Entry = entry; Error = error; }
        public AtomEntry Entry { get; }
        public Exception Error { get; }
        public bool Cancelled => false;
    }

    /// <summary>Uploads an entry with its media into the local store in one step.</summary>
    public class ResumableUploader
    {
        public ResumableUploader() { }
        public ResumableUploader(int chunkSize) { ChunkSize = chunkSize; }
        public int ChunkSize { get; }

        public AtomEntry Insert(Service service, Uri feedUri, AtomEntry entry, Stream media)
        {
            var folder = GDataStore.FeedFolder(feedUri);
            var inserted = service.Insert(feedUri, entry);
            Directory.CreateDirectory(folder);
            string id = inserted.Id.Content.Substring(inserted.Id.Content.LastIndexOf('/') + 1);
            using (var file = File.Create(Path.Combine(folder, GDataStore.Safe(id) + ".media")))
                media.CopyTo(file);
            return inserted;
        }
    }
}

namespace Google.GData.Client
{
    /// <summary>Puts the sign-in on each request a service makes.</summary>
    public abstract class Authenticator
    {
        protected Authenticator(string applicationName) { ApplicationName = applicationName; }
        public string ApplicationName { get; }
        public string DeveloperKey { get; set; }

        public void ApplyAuthenticationToRequest(HttpWebRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            ApplyAuthentication(request);
            if (!string.IsNullOrEmpty(ApplicationName)) request.UserAgent = ApplicationName;
        }

        protected abstract void ApplyAuthentication(HttpWebRequest request);
    }

    public class OAuth2Authenticator : Authenticator
    {
        public OAuth2Authenticator(string applicationName, OAuth2Parameters parameters) : base(applicationName) { Parameters = parameters; }
        public OAuth2Parameters Parameters { get; }

        protected override void ApplyAuthentication(HttpWebRequest request)
        {
            if (string.IsNullOrEmpty(Parameters.AccessToken) || Parameters.TokenExpiry < DateTime.Now)
                OAuthUtil.GetServiceAccountAccessToken(Parameters);
            request.Headers.Set(HttpRequestHeader.Authorization, (Parameters.TokenType ?? "Bearer") + " " + Parameters.AccessToken);
        }
    }
}
