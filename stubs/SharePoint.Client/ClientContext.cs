// Stand-in for SharePoint CSOM: the client context and client objects. Requests are queued and run
// by ExecuteQuery against the local store (Store.cs); objects read their properties from the store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Threading.Tasks;

namespace Microsoft.SharePoint.Client
{
    public enum ClientAuthenticationMode { Default, FormsAuthentication, Anonymous }

    public class WebRequestExecutor
    {
        internal WebRequestExecutor(HttpWebRequest request) { WebRequest = request; }
        public HttpWebRequest WebRequest { get; }
        /// <summary>The headers the request is sent with: a collection of its own (as CSOM's is), so
        /// headers an HttpWebRequest keeps for its properties (Keep-Alive...) can be set too.</summary>
        public WebHeaderCollection RequestHeaders { get; } = new WebHeaderCollection();
    }

    public class WebRequestEventArgs : EventArgs
    {
        internal WebRequestEventArgs(WebRequestExecutor executor) { WebRequestExecutor = executor; }
        public WebRequestExecutor WebRequestExecutor { get; }
    }

    /// <summary>An error the service answers with.</summary>
    public class ServerException : Exception
    {
        public ServerException(string message, string serverErrorTypeName = "Microsoft.SharePoint.SPException", int serverErrorCode = -2146232832) : base(message)
        {
            ServerErrorTypeName = serverErrorTypeName;
            ServerErrorCode = serverErrorCode;
        }
        public string ServerErrorTypeName { get; }
        public int ServerErrorCode { get; }
        public string ServerErrorValue { get; set; }
        public string ServerStackTrace { get; set; }
        public Dictionary<string, object> ServerErrorDetails { get; } = new Dictionary<string, object>();
        public Guid ServerErrorTraceCorrelationId { get; set; }
    }

    public class ClientRuntimeContext : IDisposable
    {
        private readonly List<Action> pending = new List<Action>();

        public ClientRuntimeContext(string webFullUrl)
        {
            if (string.IsNullOrEmpty(webFullUrl)) throw new ArgumentNullException(nameof(webFullUrl));
            var uri = new Uri(webFullUrl);
            Url = webFullUrl.TrimEnd('/');
            Host = uri.Host;
            WebUrl = uri.AbsolutePath == "/" ? "/" : uri.AbsolutePath.TrimEnd('/');
        }

        public string Url { get; }
        internal string Host { get; }
        internal string WebUrl { get; }
        public ICredentials Credentials { get; set; }
        public int RequestTimeout { get; set; } = 180000;
        public bool DisableReturnValueCache { get; set; }
        public string ApplicationName { get; set; }
        public string ClientTag { get; set; }
        public ClientAuthenticationMode AuthenticationMode { get; set; }
        public bool HasPendingRequest => pending.Count > 0;
        public event EventHandler<WebRequestEventArgs> ExecutingWebRequest;

        internal void Enqueue(Action action) => pending.Add(action);

        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            if (clientObject == null) throw new ArgumentNullException(nameof(clientObject));
            Enqueue(() => clientObject.Loaded = true);
        }

        public IEnumerable<T> LoadQuery<T>(IEnumerable<T> clientObjects) where T : ClientObject
        {
            var result = new List<T>();
            Enqueue(() => result.AddRange(clientObjects));
            return result;
        }

        private readonly Dictionary<long, object> results = new Dictionary<long, object>();
        public void AddQuery(ClientAction query)
        {
            if (query is ClientActionInvokeStaticMethod call)
                Enqueue(() =>
                {
                    var value = call.Invoke();
                    if (results.TryGetValue(call.Id, out var target) && target != null)
                        target.GetType().GetProperty("Value").SetValue(target, value, null);
                });
            else Enqueue(query.Run);
        }
        public void AddQueryIdAndResultObject(long id, object obj) => results[id] = obj;

        /// <summary>Runs the queued requests in order; the first failure stops the rest and is thrown.</summary>
        public virtual void ExecuteQuery()
        {
            var request = (HttpWebRequest)WebRequest.Create(Url + "/_vti_bin/client.svc/ProcessQuery");
            ExecutingWebRequest?.Invoke(this, new WebRequestEventArgs(new WebRequestExecutor(request)));
            var actions = pending.ToList();
            pending.Clear();
            foreach (var action in actions) action();
        }

        public Task ExecuteQueryAsync() => Task.Run(() => ExecuteQuery());

        public virtual void Dispose() { }
    }

    public class ClientContext : ClientRuntimeContext
    {
        public ClientContext(string webFullUrl) : base(webFullUrl)
        {
            if (!System.IO.File.Exists(Path.Combine(SpStore.Dir(Host, WebUrl), SpStore.WebFile)))
                SpStore.Write(Path.Combine(SpStore.Dir(Host, WebUrl), SpStore.WebFile), new WebInfo { Title = SpStore.Name(WebUrl) });
            Web = new Web(this, WebUrl);
            Site = new Site(this, WebUrl);
        }

        public ClientContext(Uri webFullUrl) : this(webFullUrl.ToString()) { }

        public Web Web { get; }
        public Site Site { get; }
    }

    /// <summary>A request to queue as it stands (static method calls and the like).</summary>
    public class ClientAction
    {
        private readonly Action action;
        internal ClientAction(Action action) { this.action = action; }
        internal void Run() => action();
    }

    /// <summary>A call of a static server method; the people picker's ResolveUser is answered
    /// from the site's users, and its JSON result handed to the result object of the query id.</summary>
    public class ClientActionInvokeStaticMethod : ClientAction
    {
        private static long nextId;
        public ClientActionInvokeStaticMethod(ClientRuntimeContext context, string typeId, string methodName, object[] parameters)
            : base(() => { })
        {
            Id = System.Threading.Interlocked.Increment(ref nextId);
            Context = context; TypeId = typeId; MethodName = methodName; Parameters = parameters;
        }
        public long Id { get; }
        internal ClientRuntimeContext Context { get; }
        public string TypeId { get; }
        public string MethodName { get; }
        internal object[] Parameters { get; }
        internal object Invoke()
        {
            if (MethodName == "ClientPeoplePickerResolveUser" && Parameters?.FirstOrDefault() is Microsoft.SharePoint.ApplicationPages.ClientPickerQuery.ClientPeoplePickerQueryParameters q)
            {
                var users = SpStore.Users(Context.Host, Context.WebUrl).Principals;
                var p = users.FirstOrDefault(x => string.Equals(x.Email, q.QueryString, StringComparison.OrdinalIgnoreCase) || (x.LoginName ?? "").EndsWith("|" + q.QueryString, StringComparison.OrdinalIgnoreCase));
                return Newtonsoft.Json.JsonConvert.SerializeObject(new { Key = p?.LoginName ?? q.QueryString, DisplayText = p?.Title ?? q.QueryString, IsResolved = p != null, EntityType = "User", EntityData = new { Email = p?.Email ?? q.QueryString } });
            }
            throw new ServerException("The method " + TypeId + "." + MethodName + " is not available.");
        }
    }

    public abstract class ClientObject
    {
        protected ClientObject(ClientRuntimeContext context, string url) { Context = context; Url = url; }
        public ClientRuntimeContext Context { get; }
        internal ClientContext Ctx => (ClientContext)Context;
        /// <summary>The server-relative url of what the object stands for.</summary>
        internal string Url { get; set; }
        internal bool Loaded { get; set; }
        internal string Host => Context.Host;
        internal string FullPath => SpStore.Dir(Host, Url);
        public virtual bool ServerObjectIsNull => !(System.IO.File.Exists(FullPath) || Directory.Exists(FullPath));
        public bool IsPropertyAvailable(string propertyName) => true;
        public bool IsObjectPropertyInstantiated(string propertyName) => true;
        public object Tag { get; set; }
        public void RefreshLoad() { }
    }

    public class ClientObjectCollection<T> : ClientObject, IEnumerable<T> where T : ClientObject
    {
        private readonly Func<IEnumerable<T>> source;
        internal ClientObjectCollection(ClientRuntimeContext context, string url, Func<IEnumerable<T>> source) : base(context, url) { this.source = source; }
        internal List<T> Items => source().ToList();
        public int Count => Items.Count;
        public T this[int index] => Items[index];
        public bool AreItemsAvailable => true;
        public IEnumerator<T> GetEnumerator() => source().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ClientResult<T>
    {
        public ClientResult() { }
        internal ClientResult(T value) { Value = value; }
        public T Value { get; internal set; }
    }

    public static class ClientObjectQueryableExtension
    {
        public static IEnumerable<T> Include<T>(this IEnumerable<T> clientObjects, params Expression<Func<T, object>>[] retrievals) where T : ClientObject => clientObjects;
        public static IEnumerable<T> IncludeWithDefaultProperties<T>(this IEnumerable<T> clientObjects, params Expression<Func<T, object>>[] retrievals) where T : ClientObject => clientObjects;
    }

    public class ResourcePath
    {
        private ResourcePath(string decodedUrl) { DecodedUrl = decodedUrl; }
        public string DecodedUrl { get; }
        public static ResourcePath FromDecodedUrl(string decodedUrl) => new ResourcePath(decodedUrl);
        public override string ToString() => DecodedUrl;
    }

    public class SharePointOnlineCredentials : ICredentials
    {
        public SharePointOnlineCredentials(string username, System.Security.SecureString password) { UserName = username; Password = password; }
        public string UserName { get; }
        internal System.Security.SecureString Password { get; }
        public NetworkCredential GetCredential(Uri uri, string authType) => new NetworkCredential(UserName, Password);
        public string GetAuthenticationCookie(Uri url) => "SPOIDCRL=" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(UserName + "|" + url.Host));
    }
}

namespace Microsoft.SharePoint.Client
{
    /// <summary>Named by callers' using aliases only; nothing of it is called.</summary>
    public class UserGroup : ClientObject
    {
        internal UserGroup(ClientRuntimeContext context, string url) : base(context, url) { }
    }

    /// <summary>Named by callers' using aliases only; nothing of it is called.</summary>
    public class SynchronizationContext
    {
    }
}
